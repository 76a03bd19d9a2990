namespace Peldera.SourceResolver.Yarn.Services;

/// <summary>
/// A package.json of a yarn workspace (its full path), with the content it had before the resolution.
/// </summary>
public sealed record WorkspaceFile(string FilePath, string OriginalContent);
