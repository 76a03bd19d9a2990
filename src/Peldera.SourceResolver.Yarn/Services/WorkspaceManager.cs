/*
 * Builds one result for a single workspace, using the dependency resolution service as a shared
 * builder. It resets the service and adds the direct nodes found in the lock. It then walks the
 * lock breadth-first from those nodes, adding child links, records the packages that failed to
 * install, and ends the resolution. Because of the reset, anything the service held beforehand is
 * discarded, so a caller must take earlier results out of the service before calling this.
 */
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using Peldera.SourceResolver.Yarn.DependencyProvider;

namespace Peldera.SourceResolver.Yarn.Services;

/// <summary>
/// The dependencies of one workspace, read from the root's yarn.lock: the workspace's own dependencies are direct,
/// what they bring from the lock sits below them, and the packages that failed to install are reported as potential
/// private packages.
/// </summary>
public sealed class WorkspaceManager(IJsonFileParser jsonParser) : IWorkspaceManager
{
    public DependencyResolutionResult GetWorkspaceDependencies(IDependencyResolutionService dependencyResolutionService,
        IDictionary<string, YarnPackageLockDependency> yarnLock, string workspaceFilePath, string workspaceContent,
        IEnumerable<MissingPackage>? failedToInstall = null)
    {
        dependencyResolutionService.ResetDependencyResolution();
        dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Success);
        dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.DependencyResolver);
        dependencyResolutionService.SetPackageManagerFile(workspaceFilePath);

        // Lookups run on a copy of the lock rather than on the caller's dictionary.
        var lockDependencies = new Dictionary<string, YarnPackageLockDependency>(yarnLock);
        var packageJson = jsonParser.ParseString<PackageJsonDto>(workspaceContent);
        var pending = new Queue<(string Key, ResolvedDependencyV2 Node)>();
        // Dependencies are handled before devDependencies. A package listed in both gets two
        // direct nodes, one for each development flag.
        foreach (var (dependencies, isDev) in new[] { (packageJson.Dependencies, false), (packageJson.DevDependencies, true) })
        {
            foreach (var (name, range) in dependencies.EmptyIfNull())
            {
                // The key asked for is name@range, for example "lodash@^4.17.0". A package the
                // lock does not hold is left out and gets no node.
                var key = Find(lockDependencies, $"{name}@{range}", isDirect: true, isDev, out var node);
                if (key is not null)
                {
                    dependencyResolutionService.AddDependency(node);
                    pending.Enqueue((key, node));
                }
            }
        }

        // Visited entries are keyed by lock key and development flag, so cycles in the lock end
        // here instead of looping. A package reached again still gets a fresh node and link from
        // its parent, but its children are walked only once per flag.
        var seen = new HashSet<(string, bool)>();
        while (pending.TryDequeue(out var parent))
        {
            if (!seen.Add((parent.Key, parent.Node.IsDevelopment)))
            {
                continue;
            }

            // Indexing by parent.Key cannot miss, since that key came out of the lock through
            // Find.
            foreach (var child in lockDependencies[parent.Key].AllDependencies)
            {
                // A child inherits its parent's development flag, so everything below a
                // devDependency is marked as development.
                var childKey = Find(lockDependencies, child, isDirect: false, parent.Node.IsDevelopment, out var childNode);
                if (childKey is not null)
                {
                    dependencyResolutionService.AddChildDependency(parent.Node, childNode);
                    pending.Enqueue((childKey, childNode));
                }
            }
        }

        // The list is built once so that both filters read the same packages.
        var missing = failedToInstall.EmptyIfNull().ToList();
        dependencyResolutionService.AddPotentialPrivatePackage(missing.Where(package => !package.IsDevelopment),
            missing.Where(package => package.IsDevelopment));
        // Single throws unless ending the resolution yields exactly one result.
        return dependencyResolutionService.EndDependencyResolution().Single();
    }

    private static string? Find(Dictionary<string, YarnPackageLockDependency> lockDependencies, string packageKey, bool isDirect, bool isDev, out ResolvedDependencyV2 node)
    {
        var (lockKey, name) = YarnDependenciesProvider.SearchLockDependencies(lockDependencies, packageKey);
        // The out parameter is assigned on the miss path too, but callers read it only when a key
        // is returned.
        node = null!;
        if (string.IsNullOrEmpty(lockKey))
        {
            return null;
        }

        var dependency = lockDependencies[lockKey];
        node = new ResolvedDependencyV2(Guid.NewGuid(), name, dependency.Version, isDirect, isDev, ResolvingModuleType.TypeScript,
            isSecondLevelTransitive: false, isThirdLevelTransitive: false,
            new ResolvedDependencyAdditionalData { ResolvedUrl = dependency.Resolved?.Split('#').First() ?? string.Empty },
            childDependenciesIds: null, sourcesExclusionPaths: null);
        return lockKey;
    }
}
