using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

/// <summary>
/// What a whole scan found: the scanned package, the files analyzed and the dependencies resolved
/// from each manifest.
/// </summary>
public sealed class SourceResolverResult
{
    public ScanMetadata ScanMetadata { get; set; } = new();
    public IReadOnlyCollection<FileMetadata> AnalyzedFiles { get; set; } = [];
    public IReadOnlyCollection<DependencyResolutionResult> DependencyResolutionResults { get; set; } = [];
}

/// <summary>
/// The package the scan was asked about, when it has one.
/// </summary>
public sealed class ScanMetadata
{
    public string PackageName { get; set; }
    public string PackageType { get; set; }
    public string PackageVersion { get; set; }
}

/// <summary>
/// A file of the scanned project, with its SHA-1 when its extension is fingerprinted.
/// </summary>
public sealed class FileMetadata
{
    public string RelativePath { get; set; }
    public long Size { get; set; }
    public string Sha1 { get; set; }
}
