using Peldera.SourceResolver.Maven.Models;

namespace Peldera.SourceResolver.Maven.MetaVersionResolver;

public interface IMavenMetaVersionResolver
{
    /// <summary>
    /// Resolves any meta-versions (LATEST, RELEASE) in the parsed dependency rows.
    /// </summary>
    Task ResolveMetaVersions(IReadOnlyCollection<MavenTextTreeRow> rows, CancellationToken cancellationToken);

    /// <summary>
    /// Returns true if any row uses LATEST or RELEASE as its version.
    /// </summary>
    bool ContainsMetaVersions(IReadOnlyCollection<MavenTextTreeRow> rows);
}
