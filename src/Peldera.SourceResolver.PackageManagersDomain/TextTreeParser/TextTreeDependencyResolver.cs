using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

/// <summary>
/// Builds the dependency tree from text-tree rows: a row is a child of the nearest row above it with a lower
/// hierarchy; rows at the lowest hierarchy are direct dependencies. Ignored rows and their subtrees are skipped.
/// </summary>
public static class TextTreeDependencyResolver<T> where T : ITextTreeRow
{
    public static void ResolveTreeDependencies(IReadOnlyCollection<T> rows, IDependencyResolutionService dependencyResolutionService)
    {
        if (rows.Count == 0)
        {
            return;
        }

        var directHierarchy = rows.Min(row => row.Hierarchy);
        var parents = new Stack<(int Hierarchy, ResolvedDependencyV2 Dependency)>();
        int? ignoredHierarchy = null;
        foreach (var row in rows)
        {
            if (ignoredHierarchy is not null && row.Hierarchy > ignoredHierarchy)
            {
                continue;
            }

            ignoredHierarchy = row.ShouldBeIgnored ? row.Hierarchy : null;
            while (parents.Count > 0 && parents.Peek().Hierarchy >= row.Hierarchy)
            {
                parents.Pop();
            }

            if (row.ShouldBeIgnored)
            {
                continue;
            }

            var dependency = row.ToResolvedDependencyV2(row.Hierarchy == directHierarchy);
            dependencyResolutionService.AddDependency(dependency);
            if (parents.Count > 0)
            {
                dependencyResolutionService.AddChildDependency(parents.Peek().Dependency, dependency);
            }

            parents.Push((row.Hierarchy, dependency));
        }
    }
}
