namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

/// <summary>
/// The SHA-1 of a fingerprinted file of the scan.
/// </summary>
public sealed class FingerprintDto
{
    public string FilePath { get; set; }
    public long Size { get; set; }
    public string Type { get; set; }
    public string Value { get; set; }
}
