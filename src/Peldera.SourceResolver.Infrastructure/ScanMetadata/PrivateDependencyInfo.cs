/*
 * A mutable holder for the name, version and type of one private dependency.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanMetadata;

public sealed class PrivateDependencyInfo : IPrivateDependencyInfo
{
    public string PrivateDependencyName { get; set; }
    public string PrivateDependencyVersion { get; set; }
    public string PrivateDependencyType { get; set; }
}
