/*
 * Contract for a store of dependency nodes. Each added node gets a Guid, and links between parents
 * and children are recorded. Presence can be checked by equivalence or by name and scope flags,
 * and a cloned copy can be taken. The direct and development flags can be changed after a node is
 * added.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

public interface IDependencyNodeManager
{
    void CleanData();
    Guid AddNode(ResolvedDependencyV2 dependency);
    void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency);
    bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency);
    bool ContainsDependency(string packageName, bool isDirect, bool isDev);
    bool ContainsAnyDirectDependency();
    bool ContainsAnyDependency();
    IDictionary<Guid, DependencyNode> GetClonedDependencies();
    void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency);
    void SetDependencyIsDevelopmentStatus(ResolvedDependencyV2 childNode, bool markAsDev);
}
