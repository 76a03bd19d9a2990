/*
 * Shape of the resolver's JSON output; the service shown reads only HierarchicalDependencies,
 * walking them recursively through NestedDependencies.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Maven.MavenApi
{
    internal class MavenDependenciesTree
    {
        public ICollection<HierarchicalMavenDependencyNode> HierarchicalDependencies { get; set; }

        public ICollection<MavenDependencyNode> FlatDependencies { get; set; }

        public int DependenciesCount { get; set; }

        public int FailedResolutionsCount { get; set; }
    }
}
