using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder.PrivatePackage;

/// <summary>
/// Packages that a resolution could not fetch and that may come from a private registry.
/// </summary>
public sealed class PotentialPrivatePackages
{
    public List<Package> Production { get; } = [];
    public List<Package> Development { get; } = [];
}
