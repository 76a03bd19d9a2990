namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

/// <summary>
/// A package-manager file of the scan and the outcome of its resolution.
/// </summary>
public sealed class ManifestDto
{
    public string FilePath { get; set; }
    public string ResolvingModuleType { get; set; }
    public string Status { get; set; }
}
