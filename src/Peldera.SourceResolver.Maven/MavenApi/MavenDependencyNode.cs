/*
 * One dependency as reported in the resolver JSON: Maven coordinates, scope, optional flag,
 * repositories and resolution failures, plus premanaged values and an overriding node.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Maven.MavenApi
{
    internal class MavenDependencyNode
    {
        public string ArtifactId { get; set; }
        public string GroupId { get; set; }
        public string Extension { get; set; }
        public string Classifier { get; set; }
        public string Version { get; set; }
        public ICollection<string> Repositories { get; set; }
        public string Scope { get; set; }
        public bool IsOptional { get; set; }
        public ICollection<ResolutionFailure> Failures { get; set; }

        public string PremanagedVersion { get; set; }
        public string PremanagedScope { get; set; }

        public HierarchicalMavenDependencyNode OverridingNode { get; set; }
        public bool NestedNodeResolutionFailed { get; set; }

        /// <summary>
        /// Enhances the default implementation of ToString returning include the information about the package
        /// </summary>
        public override string ToString()
        {
            // Group comes first, so GroupId "g", ArtifactId "a" and Version "1.0" give "g:a:1.0";
            // the service uses this in its warning when it skips a root node.
            return $"{GroupId}:{ArtifactId}:{Version}";
        }
    }
}
