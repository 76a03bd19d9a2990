/*
 * Contract for resolving one workspace's dependencies from its file path and content against a
 * parsed lock file map, optionally given packages that failed to install.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Yarn.DependencyProvider;

namespace Peldera.SourceResolver.Yarn.Services;

public interface IWorkspaceManager
{
    DependencyResolutionResult GetWorkspaceDependencies(
        IDependencyResolutionService dependencyResolutionService,
        IDictionary<string, YarnPackageLockDependency> yarnLock,
        string workspaceFilePath,
        string workspaceContent,
        IEnumerable<MissingPackage>? failedToInstall = null);
}
