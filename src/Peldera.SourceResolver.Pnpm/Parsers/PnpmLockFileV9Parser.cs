/*
 * Turns a pnpm lock file of version 9 or later into a dependency graph inside the resolution
 * service. Parse runs four passes in a fixed order. First, importers give the versions each
 * project asks for directly. Next, every snapshot becomes a node, flagged direct and dev or prod
 * by matching against those versions. Then snapshot dependency maps become parent-child edges.
 * Finally, breadth-first walks from direct dev nodes and then direct prod nodes spread the dev
 * flag downward. Nodes are keyed name@version, and snapshots that share a key are merged into one
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Pnpm.Models;

namespace Peldera.SourceResolver.Pnpm.Parsers;

public sealed class PnpmLockFileV9Parser(IPnpmParserUtils parserUtils) : IParsingStrategy
{
    public bool ShouldParse(float lockFileVersion) => lockFileVersion >= 9.0f;

    public void Parse(IDependencyResolutionService dependencyResolutionService, PnpmLockFile lockFile, float lockFileVersion)
    {
        // Each map goes from a package name to every version listed for it across all importers,
        // so a name pinned differently by two workspaces gets two entries.
        var rootDeps = new Dictionary<string, List<string>>();
        var rootDevDeps = new Dictionary<string, List<string>>();
        ParseImportersSection(lockFile, rootDeps, rootDevDeps);

        // Holds the node keys of direct prod dependencies, so that the dev walk can leave them,
        // and everything reached only through them, untouched.
        var directProdKeys = new HashSet<string>();
        var snapshotNodes = new Dictionary<string, ResolvedDependencyV2>();
        var snapshotByKey = new Dictionary<string, List<SnapshotInfo>>();
        ParseSnapshotsSection(dependencyResolutionService, lockFile, lockFileVersion, rootDevDeps, rootDeps, directProdKeys, snapshotByKey, snapshotNodes);
        LinkChildrenToParents(dependencyResolutionService, lockFile, lockFileVersion, snapshotNodes, snapshotByKey);
        // The dev walk runs before the prod walk, so a node reachable from both a dev root and a
        // prod root ends up as prod.
        PropagateIsDevelopmentStatus(lockFile.Packages, snapshotByKey, snapshotNodes, lockFileVersion, dependencyResolutionService, directProdKeys, isDev: true);
        PropagateIsDevelopmentStatus(lockFile.Packages, snapshotByKey, snapshotNodes, lockFileVersion, dependencyResolutionService, directProdKeys, isDev: false);
    }

    /// <summary>
    /// Entries with an empty or null version are skipped. Duplicates are kept, so the same version
    /// can appear twice in one name's list.
    /// </summary>
    private static void ParseImportersSection(PnpmLockFile lockFile, Dictionary<string, List<string>> deps, Dictionary<string, List<string>> devDeps)
    {
        foreach (var importer in lockFile.Importers)
        {
            foreach (var (name, info) in importer.Value.Dependencies)
            {
                if (!info.Version.IsNullOrEmpty())
                {
                    deps.TryAdd(name, []);
                    deps[name].Add(info.Version);
                }
            }

            foreach (var (name, info) in importer.Value.DevDependencies)
            {
                if (!info.Version.IsNullOrEmpty())
                {
                    devDeps.TryAdd(name, []);
                    devDeps[name].Add(info.Version);
                }
            }
        }
    }

    private void ParseSnapshotsSection(IDependencyResolutionService dependencyResolutionService,
                                       PnpmLockFile lockFile,
                                       float lockFileVersion,
                                       Dictionary<string, List<string>> devDeps,
                                       Dictionary<string, List<string>> deps,
                                       HashSet<string> directProdKeys,
                                       Dictionary<string, List<SnapshotInfo>> snapshotByKey,
                                       Dictionary<string, ResolvedDependencyV2> snapshotNodes)
    {
        // An aliased dependency ("milli: npm:ms@2.1.3") has the real package's key as its version, in importers and snapshots alike.
        var devDepsVersions = devDeps.Values.SelectMany(versions => versions).ToHashSet();
        // The flattened sets let a snapshot key be matched against importer versions directly,
        // without a lookup by name. The name lookup would fail for an alias, because the importer
        // lists the alias name.
        var depsVersions = deps.Values.SelectMany(versions => versions).ToHashSet();

        foreach (var kvp in lockFile.Snapshots)
        {
            var (name, snapshotVersion) = parserUtils.ParsePnpmKey(kvp.Key, lockFileVersion);
            // A version starting with http or file: is a location rather than a semver, and it is
            // passed on as the resolved URL.
            var resolvedUrl = snapshotVersion.StartsWith("http") || snapshotVersion.StartsWith("file:") ? snapshotVersion : null;
            var version = ResolveVersion(lockFile.Packages, name, snapshotVersion);

            var isDevelopment = false;
            bool isDirect = false;
            if ((devDeps.TryGetValue(name, out var devDepsForName) && devDepsForName.Any(v => parserUtils.TrimPeerDeps(lockFileVersion, v).Equals(snapshotVersion)))
                || devDepsVersions.Contains(kvp.Key))
            {
                isDevelopment = true;
                isDirect = true;
            }

            // This test runs after the dev test, so a package listed as both dev and prod ends up
            // as a direct prod dependency.
            if ((deps.TryGetValue(name, out var depsForName) && depsForName.Any(v => parserUtils.TrimPeerDeps(lockFileVersion, v).Equals(snapshotVersion)))
                || depsVersions.Contains(kvp.Key))
            {
                isDevelopment = false;
                isDirect = true;
                // Keyed the same way as nodes (name@resolved version), so the dev walk's child
                // keys can be found here.
                directProdKeys.Add(ResolveNodeKey(name, version));
            }

            // The test uses the resolved version, so a package whose entry gives a file: version
            // is marked private.
            var isPrivate = version.StartsWith("file:");
            var dependency = parserUtils.MapToDependency(name, version, isDirect, isDevelopment, isPrivate, resolvedUrl);
            dependencyResolutionService.AddDependency(dependency);
            // Snapshots that differ only in their peer suffix are one node, with the children of them all.
            var nodeKey = ResolveNodeKey(name, version);
            // Every snapshot under the key is kept, so edges and walks see the children of each
            // one.
            snapshotByKey.TryAdd(nodeKey, []);
            snapshotByKey[nodeKey].Add(kvp.Value);
            // TryAdd keeps the node of the first snapshot seen for this key.
            snapshotNodes.TryAdd(nodeKey, dependency);
        }
    }

    /// <summary>
    /// Walks every pair of key and snapshot, so a merged node gets edges from the regular and
    /// optional maps of each of its snapshots.
    /// </summary>
    private void LinkChildrenToParents(IDependencyResolutionService dependencyResolutionService,
                                       PnpmLockFile lockFile,
                                       float lockFileVersion,
                                       Dictionary<string, ResolvedDependencyV2> snapshotNodes,
                                       Dictionary<string, List<SnapshotInfo>> snapshotByKey)
    {
        foreach (var (key, snapshotInfo) in snapshotByKey.SelectMany(kvp => kvp.Value.Select(info => (kvp.Key, info))))
        {
            // This lookup has a match because snapshotByKey and snapshotNodes receive the same key
            // in the same iteration of ParseSnapshotsSection.
            var parentNode = snapshotNodes[key];

            if (!snapshotInfo.Dependencies.IsNullOrEmpty())
            {
                AddChildRelationships(lockFile.Packages, parentNode, lockFileVersion, snapshotInfo.Dependencies, snapshotNodes, dependencyResolutionService);
            }

            if (!snapshotInfo.OptionalDependencies.IsNullOrEmpty())
            {
                AddChildRelationships(lockFile.Packages, parentNode, lockFileVersion, snapshotInfo.OptionalDependencies, snapshotNodes, dependencyResolutionService);
            }
        }
    }

    /// <summary>
    /// Breadth-first walk from the direct nodes whose dev flag equals isDev. It sets that flag on
    /// every snapshot child it can reach. In the dev pass, children that are direct prod
    /// dependencies are neither changed nor entered.
    /// </summary>
    private void PropagateIsDevelopmentStatus(Dictionary<string, PackageInfo> packages,
                                              Dictionary<string, List<SnapshotInfo>> snapshotByKey,
                                              Dictionary<string, ResolvedDependencyV2> snapshotNodes,
                                              float lockFileVersion,
                                              IDependencyResolutionService dependencyResolutionService,
                                              HashSet<string> directProdKeys,
                                              bool isDev)
    {
        var queue = new Queue<ResolvedDependencyV2>(snapshotNodes.Values.Where(node => node.IsDirect && node.IsDevelopment == isDev));
        var visited = new HashSet<string>();

        while (queue.Count > 0)
        {
            var node = queue.Dequeue();
            // This matches the key used in ParseSnapshotsSection because each node was created
            // with its resolved version.
            var nodeKey = ResolveNodeKey(node.Id.Name, node.Id.Version);
            // visited stops cycles and repeat visits, and a node without snapshot entries has no
            // children to follow.
            if (!visited.Add(nodeKey) || !snapshotByKey.TryGetValue(nodeKey, out var snapshotInfos))
                continue;

            // Children come from the regular and optional maps of every snapshot merged under this
            // key.
            foreach (var dep in snapshotInfos.SelectMany(info => info.Dependencies.EmptyIfNull().Concat(info.OptionalDependencies)))
            {
                var trimmedVersion = parserUtils.TrimPeerDeps(lockFileVersion, dep.Value);
                var version = ResolveVersion(packages, dep.Key, trimmedVersion);
                var childKey = ResolveChildKey(snapshotNodes, dep.Key, version);
                // Skipping here also stops the dev flag from passing through a direct prod package
                // to its children.
                if (isDev && directProdKeys.Contains(childKey))
                    continue;

                // A child that has no snapshot node is ignored.
                if (!snapshotNodes.TryGetValue(childKey, out var childNode))
                    continue;

                // The service is told only when the flag changes. The child is enqueued either
                // way, so its own children are still checked.
                if (childNode.IsDevelopment != isDev)
                {
                    dependencyResolutionService.SetDependencyIsDevelopmentStatus(childNode, isDev);
                    childNode.IsDevelopment = isDev;
                }

                queue.Enqueue(childNode);
            }
        }
    }

    /// <summary>
    /// Resolves child keys the same way as the propagation walk, so edges and dev status land on
    /// the same nodes. A child with no node gets no edge.
    /// </summary>
    private void AddChildRelationships(Dictionary<string, PackageInfo> packages, ResolvedDependencyV2 parentNode, float lockFileVersion, Dictionary<string, string> deps, Dictionary<string, ResolvedDependencyV2> snapshotNodes, IDependencyResolutionService dependencyResolutionService)
    {
        foreach (var (depName, depVersion) in deps)
        {
            var trimmedVersion = parserUtils.TrimPeerDeps(lockFileVersion, depVersion);
            var resolvedVersion = ResolveVersion(packages, depName, trimmedVersion);
            if (snapshotNodes.TryGetValue(ResolveChildKey(snapshotNodes, depName, resolvedVersion), out var childNode))
            {
                dependencyResolutionService.AddChildDependency(parentNode, childNode);
            }
        }
    }

    private static string ResolveVersion(Dictionary<string, PackageInfo> packages, string name, string snapshotVersion)
    {
        var key = ResolveNodeKey(name, snapshotVersion);
        return packages.TryGetValue(key, out var package) && !package.Version.IsNullOrEmpty() ? package.Version : snapshotVersion;
    }

    private static string ResolveChildKey(Dictionary<string, ResolvedDependencyV2> snapshotNodes, string name, string version) =>
        snapshotNodes.ContainsKey(version) ? version : ResolveNodeKey(name, version);

    private static string ResolveNodeKey(string name, string version) => $"{name}@{version}";
}
