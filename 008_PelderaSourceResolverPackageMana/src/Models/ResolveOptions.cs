using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

/// <summary>
/// Base of the per-file options handed to a dependency resolver.
/// </summary>
public abstract class ResolveOptions
{
    public DependencyType DependencyType { get; }
    public string ResolverName { get; }

    protected ResolveOptions(DependencyType dependencyType, string resolverName)
    {
        DependencyType = dependencyType;
        ResolverName = resolverName;
    }
}
