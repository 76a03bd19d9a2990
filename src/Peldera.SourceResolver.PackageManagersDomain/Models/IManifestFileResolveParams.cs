namespace Peldera.SourceResolver.PackageManagersDomain.Models;

/// <summary>
/// Marker interface for grouping different resolution parameters for manifest files based ecosystem scan.
/// </summary>
public interface IManifestFileResolveParams
{
    /// <summary>
    /// Relative manifest file path based on project path.
    /// </summary>
    string ManifestFileRelativePath { get; }
}
