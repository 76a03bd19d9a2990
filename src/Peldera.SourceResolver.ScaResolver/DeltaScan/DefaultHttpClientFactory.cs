/*
 * Gives every caller, whatever client name it passes, a brand-new HttpClient with default
 * settings.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Peldera.SourceResolver.ScaResolver.DeltaScan;

[ExcludeFromCodeCoverage]
public sealed class DefaultHttpClientFactory : IHttpClientFactory
{
    public HttpClient CreateClient(string name)
    {
        return new HttpClient();
    }
}
