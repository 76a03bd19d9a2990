using Peldera.SourceResolver.Maven.Models;

namespace Peldera.SourceResolver.Maven.MetaVersionResolver;

internal interface IMavenMetaVersionResolver
{
    Task ResolveMetaVersions(IReadOnlyCollection<MavenTextTreeRow> rows, CancellationToken cancellationToken);
    bool ContainsMetaVersions(IReadOnlyCollection<MavenTextTreeRow> rows);
}
