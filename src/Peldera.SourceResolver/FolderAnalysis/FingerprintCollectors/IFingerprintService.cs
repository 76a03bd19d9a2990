using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

public interface IFingerprintService
{
    /// <summary>
    /// The file's relative path, size and SHA-1.
    /// </summary>
    FileMetadata GetFileMetadata(string projectPath, string relativePath);
}
