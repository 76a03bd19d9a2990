/*
 * Contract that resolves a link from a base URL into a string.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.CxLink;

public interface ICxLinkClient
{
    Task<string> ResolveCxLink(string baseUrl);
}
