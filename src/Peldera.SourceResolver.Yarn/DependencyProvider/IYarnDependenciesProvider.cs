/*
 * Contract for reading a directory's yarn lock file into a dependency map, given the workspace
 * files found for that directory.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Yarn.Services;

namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public interface IYarnDependenciesProvider
{
    /// <summary>
    /// A null result is allowed, so callers must check before use.
    /// </summary>
    Task<Dictionary<string, YarnPackageLockDependency>?> ParseYarnLockFile(
        IDependencyResolutionService dependencyResolutionService,
        string dirPath,
        IReadOnlySet<WorkspaceFile> workspaceFiles);
}
