/*
 * Turns one delta-scan summary into metrics sent through the logger's metric builder. For every
 * package-manager entry it sends a count metric and an elapsed-time metric, then sends the same
 * pair once for the scan as a whole, so a scan with three package managers produces eight metrics.
 * Every metric carries tenant, project and scan id plus the potential-delta, delta,
 * reference-scan-id and fixed-versions values converted to text with ToString. The per-entry
 * metrics also add the package_manager dimension.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics.Extensions;
using Peldera.SourceResolver.Infrastructure.DeltaScan;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public sealed class DeltaScanCollector : IDeltaScanCollector
{
    private readonly IExtendedLogger _logger;

    public DeltaScanCollector(IExtendedLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Reads deltaScanInfo without null checks: a null PackageManagersDeltaScanInfoDetails throws
    /// at the foreach. The scan-level metrics are sent only after the loop finishes, so an
    /// exception in any entry means no scan-level metrics are sent. An empty collection skips the
    /// loop and still sends the two scan-level metrics.
    /// </summary>
    public void CollectDeltaScanMetrics(DeltaScanInfo deltaScanInfo)
    {
        // Each entry is deconstructed into its key, which is used as the package_manager
        // dimension, and its details. The entry's two metrics differ only in value: a count versus
        // ReferenceScanElapsedTime in milliseconds. ToString is called directly on each detail
        // value, so a null one throws before that entry's metrics are sent.
        foreach (var (packageManager, deltaScanPackageManagerDetails) in deltaScanInfo.PackageManagersDeltaScanInfoDetails)
        {
            // This metric collects the amount of delta scans running per package manager file.
            _logger.BuildMetric(MetricNames.DeltaScanPackageManager)
                .WithDimension("tenant", deltaScanInfo.TenantId)
                .WithDimension("project", deltaScanInfo.ProjectId)
                .WithDimension("scan_id", deltaScanInfo.ScanId)
                .WithDimension("package_manager", packageManager)
                .WithDimension("potential_delta_scan", deltaScanPackageManagerDetails.PotentialDeltaScan.ToString())
                .WithDimension("delta_scan", deltaScanPackageManagerDetails.DeltaScan.ToString())
                .WithDimension("reference_scan_id", deltaScanPackageManagerDetails.ReferenceScanId.ToString())
                .WithDimension("fixed_packages_versions", deltaScanPackageManagerDetails.FixedPackagesVersions.ToString())
                .WithCountValue()
                .Send();
            
            // This metric collects the amount of delta scan reference scans elapsed time execution per package manager file.
            _logger.BuildMetric(MetricNames.DeltaScanPackageManagerElapsedTime)
                .WithDimension("tenant", deltaScanInfo.TenantId)
                .WithDimension("project", deltaScanInfo.ProjectId)
                .WithDimension("scan_id", deltaScanInfo.ScanId)
                .WithDimension("package_manager", packageManager)
                .WithDimension("potential_delta_scan", deltaScanPackageManagerDetails.PotentialDeltaScan.ToString())
                .WithDimension("delta_scan", deltaScanPackageManagerDetails.DeltaScan.ToString())
                .WithDimension("reference_scan_id", deltaScanPackageManagerDetails.ReferenceScanId.ToString())
                .WithDimension("fixed_packages_versions", deltaScanPackageManagerDetails.FixedPackagesVersions.ToString())
                .WithMillisecondsValue(deltaScanPackageManagerDetails.ReferenceScanElapsedTime)
                .Send();
        }
        
        // This metric collects the amount of delta scan reference scans running.
        _logger.BuildMetric(MetricNames.DeltaScan)
            .WithDimension("tenant", deltaScanInfo.TenantId)
            .WithDimension("project", deltaScanInfo.ProjectId)
            .WithDimension("scan_id", deltaScanInfo.ScanId)
            .WithDimension("potential_delta_scan", deltaScanInfo.DeltaScanInfoDetails.PotentialDeltaScan.ToString())
            .WithDimension("delta_scan", deltaScanInfo.DeltaScanInfoDetails.DeltaScan.ToString())
            .WithDimension("reference_scan_id", deltaScanInfo.DeltaScanInfoDetails.ReferenceScanId.ToString())
            .WithDimension("fixed_packages_versions", deltaScanInfo.DeltaScanInfoDetails.FixedPackagesVersions.ToString())
            .WithCountValue()
            .Send();
        
        // This metric collects the amount of delta scan reference scans elapsed time execution.
        _logger.BuildMetric(MetricNames.DeltaScanElapsedTime)
            .WithDimension("tenant", deltaScanInfo.TenantId)
            .WithDimension("project", deltaScanInfo.ProjectId)
            .WithDimension("scan_id", deltaScanInfo.ScanId)
            .WithDimension("potential_delta_scan", deltaScanInfo.DeltaScanInfoDetails.PotentialDeltaScan.ToString())
            .WithDimension("delta_scan", deltaScanInfo.DeltaScanInfoDetails.DeltaScan.ToString())
            .WithDimension("reference_scan_id", deltaScanInfo.DeltaScanInfoDetails.ReferenceScanId.ToString())
            .WithDimension("fixed_packages_versions", deltaScanInfo.DeltaScanInfoDetails.FixedPackagesVersions.ToString())
            .WithMillisecondsValue(deltaScanInfo.DeltaScanInfoDetails.ReferenceScanElapsedTime)
            .Send();
    }
}
