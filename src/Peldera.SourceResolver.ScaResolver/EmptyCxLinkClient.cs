/*
 * Resolves no links: ResolveCxLink completes at once with null for any base URL, so callers must
 * handle null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.CxLink;

namespace Peldera.SourceResolver.ScaResolver;

[ExcludeFromCodeCoverage]
public sealed class EmptyCxLinkClient : ICxLinkClient
{
    public Task<string?> ResolveCxLink(string baseUrl)
    {
        return Task.FromResult<string?>(default);
    }
}
