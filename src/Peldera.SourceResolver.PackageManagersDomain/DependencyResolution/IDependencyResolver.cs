using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

/// <summary>
/// Resolve dependencies
/// </summary>
public interface IDependencyResolver
{
    /// <summary>
    /// Resolve dependencies
    /// </summary>
    Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions);
}
