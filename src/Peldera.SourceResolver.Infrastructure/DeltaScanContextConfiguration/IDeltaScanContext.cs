/*
 * Exposes settable delta-scan information through the DeltaScanInfo property.
 */
using Peldera.SourceResolver.Infrastructure.DeltaScan;

namespace Peldera.SourceResolver.Infrastructure.DeltaScanContextConfiguration;

public interface IDeltaScanContext
{
    DeltaScanInfo DeltaScanInfo { get; set; }
}
