/*
 * Sets the feature flags from a tenant id and returns the current flag set. The downloader calls
 * GetFeatureFlags once per download.
 */
using Peldera.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.Infrastructure.FeatureFlags;

public interface IFeatureFlagsProvider
{
    void SetFeatureFlags(string tenantId);
    IFeatureFlags GetFeatureFlags();
}
