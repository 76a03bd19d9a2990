/*
 * Declares read-only name, version and type strings for a private dependency.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanMetadata;

public interface IPrivateDependencyInfo
{
    string PrivateDependencyName { get; }
    string PrivateDependencyVersion { get; }
    string PrivateDependencyType { get; }
}
