namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

/// <summary>
/// The message a package-manager file's resolution ended with.
/// </summary>
public sealed class RiskReportWarningDto
{
    public string FilePath { get; set; }
    public string Status { get; set; }
    public string Message { get; set; }
}
