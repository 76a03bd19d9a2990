/*
 * Reports metrics taken from a DeltaScanInfo value.
 */
using Peldera.SourceResolver.Infrastructure.DeltaScan;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public interface IDeltaScanCollector
{
    void CollectDeltaScanMetrics(DeltaScanInfo deltaScanInfo);
}
