/*
 * Declares the contracts for listing a project's files, which FolderAnalyzer implements, and for
 * gathering configuration-file metadata, which ScanExecutor reads right after applying
 * configurations.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.FolderAnalysis;

public interface IFolderAnalyzer
{
    /// <summary>
    /// The project's files, less those the scan arguments exclude.
    /// </summary>
    IReadOnlyCollection<FileMetadata> AnalyzeFolder(string projectPath, IScanArguments scanArguments);
}

public interface IConfigurationFileMetadataProvider
{
    /// <summary>
    /// Each added item is kept in insertion order, and duplicates are not removed.
    /// </summary>
    void AddConfigurationFileMetadata(FileMetadata fileMetadata);

    IReadOnlyCollection<FileMetadata> GetConfigurationFilesMetadata();
}
