/*
 * Settable holders for one scan's delta-scan data: tenant, project and scan ids, one details
 * object for the scan, and one per string key in a dictionary. Both start non-null, and
 * ReferenceScanId starts as Guid.Empty.
 */
namespace Peldera.SourceResolver.Infrastructure.DeltaScan;

public sealed class DeltaScanInfo
{
    public string TenantId { get; set; }

    public string ProjectId { get; set; }

    public string ScanId { get; set; }

    public DeltaScanInfoDetails DeltaScanInfoDetails { get; set; } = new();

    public Dictionary<string, DeltaScanInfoDetails> PackageManagersDeltaScanInfoDetails { get; set; } = new();
}

public sealed class DeltaScanInfoDetails
{
    public bool PotentialDeltaScan { get; set; }

    public bool DeltaScan { get; set; }

    public Guid ReferenceScanId { get; set; }

    public bool FixedPackagesVersions { get; set; }

    public long ReferenceScanElapsedTime { get; set; }
}
