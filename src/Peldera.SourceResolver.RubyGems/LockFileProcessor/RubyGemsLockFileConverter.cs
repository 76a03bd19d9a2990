/*
 * Builds the tree in two passes over the parser's output. The first pass makes and registers one
 * node per gem name, going through the sources in order. The second pass links each node to the
 * nodes of the gems its spec requires. The name-keyed dictionary is shared by both passes, so
 * every node exists before any child link is made, and a requirement may point to a gem from any
 * source.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor;

/// <summary>
/// Turns the specs of a Gemfile.lock into the dependency tree: the gems of the DEPENDENCIES section are direct,
/// each spec's own requirements are its children. A gem locked for several platforms is added once.
/// </summary>
public sealed class RubyGemsLockFileConverter : IRubyGemsLockFileConverter
{
    private const string PathSource = "PATH";
    private const string GitSource = "GIT";

    public void FillDependencies(IRubyGemsLockFileParser parser, IDependencyResolutionService resolutionService, bool isDevelopment)
    {
        // Only names are compared, so whatever version requirement DEPENDENCIES gives plays no
        // part in marking a gem as direct.
        var directGems = parser.Dependencies.Select(dependency => dependency.Name).ToHashSet();
        var nodes = new Dictionary<string, (ResolvedDependencyV2 Node, RubyGemsLockFileSpec Spec)>();

        foreach (var source in parser.Sources)
        {
            // The first spec seen for a name wins. Later specs with that name, from the same or a
            // later source, are skipped, and their version and source are not used.
            foreach (var spec in source.Specs.Where(spec => !nodes.ContainsKey(spec.Name)))
            {
                // A spec from a PATH source is flagged private. The additional data comes from the
                // spec's source and may be null.
                var dependency = new ResolvedDependencyV2(Guid.NewGuid(), spec.Name, spec.Version, directGems.Contains(spec.Name), isDevelopment,
                    ResolvingModuleType.DependencyResolver, isOptional: false, isBundled: false, GetAdditionalData(source),
                    childDependencies: null, resolutionContext: null, isPrivate: source.Type == PathSource,
                    isStandardProcessed: false, isResultProcessed: false);
                resolutionService.AddDependency(dependency);
                nodes[spec.Name] = (dependency, spec);
            }
        }

        foreach (var (node, spec) in nodes.Values)
        {
            foreach (var requirement in spec.Dependencies)
            {
                // A requirement naming a gem that has no spec in any source gets no link and is
                // dropped without notice.
                if (nodes.TryGetValue(requirement.Name, out var child))
                {
                    resolutionService.AddChildDependency(node, child.Node);
                }
            }
        }
    }

    private static ResolvedDependencyAdditionalData GetAdditionalData(RubyGemsLockFileSource source)
    {
        var remote = source.Remotes.FirstOrDefault();
        // With no remote there is no additional data at all, even for a GIT source with a
        // revision.
        if (string.IsNullOrEmpty(remote))
        {
            return null;
        }

        // Only GIT sources look up an option among revision, ref, tag and branch. For example,
        // remote "r" with revision "abc" gives the URL "r#abc", and with no such option the URL is
        // just "r".
        var revision = source.Type == GitSource ? source.Options.GetKeyOrDefault("revision", "ref", "tag", "branch") : null;
        return new ResolvedDependencyAdditionalData
        {
            ResolvedUrl = revision is null ? remote : remote + "#" + revision
        };
    }
}
