/*
 * Keeps each node under its id, with the ids of its children in a separate list. Lookups go first
 * by name and version, then by node id. Each add therefore ends on exactly one stored node, and
 * the caller's object is changed to carry that node's id. Child links are written twice: as node
 * ids on the node and as name/version ids on the dependency. The instance keeps state, so
 * CleanData must run before a new resolution.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder.Builder;

/// <summary>
/// Holds the dependency tree of one resolution. A dependency equivalent to one already held (same name
/// and version) joins that node: it takes the node's id, and the node stays direct or production if
/// any occurrence is.
/// </summary>
public sealed class DependencyNodeManager : IDependencyNodeManager
{
    private readonly Dictionary<Guid, DependencyNode> _nodes = new();

    public void CleanData() => _nodes.Clear();

    public Guid AddNode(ResolvedDependencyV2 dependency)
    {
        // FindEquivalent skips the very same object, so adding an already stored dependency again
        // falls to FindNode by its id and returns that id unchanged.
        var node = FindEquivalent(dependency) ?? FindNode(dependency);
        if (node is null)
        {
            _nodes[dependency.NodeId] = new DependencyNode { Dependency = dependency };
            return dependency.NodeId;
        }

        // The merge favours direct and production. Example: stored IsDirect=false,
        // IsDevelopment=true; a new occurrence that is direct and production leaves IsDirect=true,
        // IsDevelopment=false.
        node.Dependency.IsDirect |= dependency.IsDirect;
        node.Dependency.IsDevelopment &= dependency.IsDevelopment;
        // The caller's object now carries the shared id, so later AddChildDependency calls with it
        // reach the merged node.
        dependency.NodeId = node.Dependency.NodeId;
        return dependency.NodeId;
    }

    public void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency)
    {
        // A parent not yet held is added first; indexing with AddNode's result works because it
        // returns the id of the entry it found or created.
        var parent = FindNode(parentDependency) ?? _nodes[AddNode(parentDependency)];
        var childId = FindNode(childDependency)?.Dependency.NodeId ?? AddNode(childDependency);
        // A repeated parent-child pair changes nothing, so each edge is stored once.
        if (parent.Children.Contains(childId))
        {
            return;
        }

        parent.Children.Add(childId);
        // Compared by name and version, so the dependency's own child list holds each child
        // package once.
        if (!parent.Dependency.Children.Any(id => IsSame(id, childDependency.Id)))
        {
            parent.Dependency.Children.Add(new ResolvedDependencyId(childDependency.Name, childDependency.Version));
        }
    }

    public bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency) => FindEquivalent(dependency) is not null;

    public bool ContainsDependency(string packageName, bool isDirect, bool isDev) =>
        _nodes.Values.Any(node => node.Dependency.Name == packageName && node.Dependency.IsDirect == isDirect && node.Dependency.IsDevelopment == isDev);

    public bool ContainsAnyDirectDependency() => _nodes.Values.Any(node => node.Dependency.IsDirect);

    public bool ContainsAnyDependency() => _nodes.Count > 0;

    /// <summary>
    /// Each copy gets its own Children list, while Dependency is assigned as it stands.
    /// </summary>
    public IDictionary<Guid, DependencyNode> GetClonedDependencies() =>
        _nodes.ToDictionary(pair => pair.Key, pair => new DependencyNode { Dependency = pair.Value.Dependency, Children = [..pair.Value.Children] });

    public void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency)
    {
        foreach (var node in _nodes.Values.Where(node => isDirectDependency(node.Dependency)))
        {
            node.Dependency.IsDirect = true;
        }
    }

    /// <summary>
    /// Sets the scope of the one node, whatever it was before; the nodes below it keep theirs.
    /// </summary>
    public void SetDependencyIsDevelopmentStatus(ResolvedDependencyV2 childNode, bool markAsDev) =>
        (FindNode(childNode) ?? _nodes[AddNode(childNode)]).Dependency.IsDevelopment = markAsDev;

    private DependencyNode FindNode(ResolvedDependencyV2 dependency) => _nodes.GetValueOrDefault(dependency.NodeId);

    /// <summary>
    /// A linear scan over all nodes on every add or lookup.
    /// </summary>
    private DependencyNode FindEquivalent(ResolvedDependencyV2 dependency) =>
        _nodes.Values.FirstOrDefault(node => node.Dependency != dependency && IsSame(node.Dependency.Id, dependency.Id));

    private static bool IsSame(Package first, Package second) => first.Name == second.Name && first.Version == second.Version;
}
