using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// Extracts the scan's archives, then lists every file under the project with its size; a file whose name or
/// relative path matches one of the scan's exclude patterns (wildcards allowed) is left out, and so is an
/// extracted archive unless its type is one of the scan's include-archive types.
/// </summary>
public sealed class FolderAnalyzer(IFileSystem fileSystem, ArchiveExtractor archiveExtractor) : IFolderAnalyzer
{
    public IReadOnlyCollection<FileMetadata> AnalyzeFolder(string projectPath, IScanArguments scanArguments)
    {
        var excludePatterns = scanArguments.ExcludePatterns?.Patterns ?? [];
        var extractedArchives = archiveExtractor.ExtractArchives(projectPath, scanArguments);

        return fileSystem.Directory.EnumerateFiles(projectPath, "*", SearchOption.AllDirectories)
            .Where(path => !extractedArchives.TryGetValue(path, out var type)
                || scanArguments.IncludeArchiveFiles?.Contains(type, StringComparer.OrdinalIgnoreCase) == true)
            .Select(path => fileSystem.Path.GetRelativePath(projectPath, path).Replace('\\', '/'))
            .Where(relativePath => !excludePatterns.Any(pattern => FileNameMatcher.IsMatch(relativePath, pattern)))
            .Select(relativePath => new FileMetadata
            {
                RelativePath = relativePath,
                Size = fileSystem.FileInfo.New(fileSystem.Path.Combine(projectPath, relativePath)).Length
            })
            .ToList();
    }
}

public sealed class ConfigurationFileMetadataProvider : IConfigurationFileMetadataProvider
{
    private readonly List<FileMetadata> _configurationFilesMetadata = [];

    public void AddConfigurationFileMetadata(FileMetadata fileMetadata) => _configurationFilesMetadata.Add(fileMetadata);

    public IReadOnlyCollection<FileMetadata> GetConfigurationFilesMetadata() => _configurationFilesMetadata;
}

/// <summary>
/// Matches a relative path, or its file name, against a pattern where * stands for any run of
/// characters and ? for one.
/// </summary>
public static class FileNameMatcher
{
    public static bool IsMatch(string relativePath, string pattern) =>
        IsWildcardMatch(relativePath, pattern) || IsWildcardMatch(Path.GetFileName(relativePath), pattern);

    private static bool IsWildcardMatch(string text, string pattern) =>
        Regex.IsMatch(text,
            "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
            RegexOptions.IgnoreCase);
}
