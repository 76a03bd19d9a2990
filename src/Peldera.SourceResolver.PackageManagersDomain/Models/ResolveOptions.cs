/*
 * Subclasses pass the dependency type, the resolver name and an optional do-not-resolve flag
 * through the protected constructor. These three cannot change after construction.
 * ExecutionEnvironment can be set only in an object initializer.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

/// <summary>
/// Base of the per-file options handed to a dependency resolver.
/// </summary>
public abstract class ResolveOptions
{
    public DependencyType DependencyType { get; }
    public string ResolverName { get; }
    public bool ShouldNotBeResolved { get; }
    public ExecutionEnvironment ExecutionEnvironment { get; init; }

    protected ResolveOptions(DependencyType dependencyType, string resolverName, bool shouldNotBeResolved = false)
    {
        DependencyType = dependencyType;
        ResolverName = resolverName;
        ShouldNotBeResolved = shouldNotBeResolved;
    }
}
