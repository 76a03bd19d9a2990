/*
 * Dependency node that also carries its child nodes, forming the resolver's tree.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Maven.MavenApi
{
    internal class HierarchicalMavenDependencyNode : MavenDependencyNode
    {
        public ICollection<HierarchicalMavenDependencyNode> NestedDependencies { get; set; }
    }
}
