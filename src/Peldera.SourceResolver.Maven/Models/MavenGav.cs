/*
 * Immutable Maven coordinates whose string form joins group, artifact and version with colons.
 */
namespace Peldera.SourceResolver.Maven.Models;

public sealed record MavenGav(string GroupId, string ArtifactId, string Version)
{
    public override string ToString() => $"{GroupId}:{ArtifactId}:{Version}";
}
