/*
 * Declares the calls that post each kind of scan evidence for a scan id, plus one call that copies
 * evidences from a source scan to a target scan.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

namespace Peldera.SourceResolver.ScanResults;

public interface IScanResultsClient
{
    Task PostManifestsAsync(Guid scanId, IEnumerable<ManifestDto> manifests);
    Task PostFingerprintsAsync(Guid scanId, IEnumerable<FingerprintDto> fingerprints);
    Task PostWarningsAsync(Guid scanId, IEnumerable<RiskReportWarningDto> warnings);
    Task PostDependenciesAsync(Guid scanId, IEnumerable<DependencyDto> dependencies);
    Task PostCopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId);
}
