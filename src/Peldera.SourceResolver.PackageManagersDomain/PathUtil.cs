using Peldera.SourceResolver.Infrastructure.OperatingSystem;

namespace Peldera.SourceResolver.PackageManagersDomain;

public static class PathUtil
{
    /// <summary>Quotes a file path so that a shell passes it on as one argument.</summary>
    public static string SanitizeFilePath(IOperatingSystemProvider operatingSystemProvider, string filePath) =>
        operatingSystemProvider.IsWindows()
            ? $"\"{filePath.Replace("\"", "\\\"")}\""
            : QuoteForShell(filePath);

    /// <summary>Quotes text so that a POSIX shell (sh -c) passes it on as one argument, unchanged.</summary>
    public static string QuoteForShell(string text) => $"'{text.Replace("'", "'\\''")}'";
}
