namespace Peldera.SourceResolver.Yarn.Services;

/// <summary>
/// A package.json of a yarn workspace, with the content it had before the resolution.
/// </summary>
public sealed record WorkspaceFile(string OriginalContent);
