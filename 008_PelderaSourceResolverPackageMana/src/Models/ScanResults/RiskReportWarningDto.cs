namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

public sealed class RiskReportWarningDto
{
}
