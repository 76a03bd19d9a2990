/*
 * Declares an async attempt to resolve partial results for a manifest under a base directory.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Maven.MavenApi;

public interface INativeMavenApiService
{
    /// <summary>
    /// By default, private repositories are not ignored and AllModules is the resolving type.
    /// </summary>
    Task TryResolvePartialResults(
        IDependencyResolutionService dependencyResolutionService,
        string baseDirectory,
        string manifestRelativePath,
        bool ignorePrivateRepos = false,
        ResolvingModuleType resolvingModuleType = ResolvingModuleType.AllModules);
}
