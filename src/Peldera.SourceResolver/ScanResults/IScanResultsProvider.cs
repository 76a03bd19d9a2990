/*
 * Stores a full scan's evidences or a delta scan's, or copies evidences from one scan to another,
 * each addressed by scan id.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.ScanResults;

public interface IScanResultsProvider
{
    Task StoreEvidencesAsync(Guid scanId, SourceResolverResult scanResult);
    Task StoreEvidencesDeltaScanAsync(Guid scanId, SourceResolverResult scanResult);
    Task CopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId);
}
