/*
 * Runs RestSharp requests, with or without credentials. Also adds basic authentication, removes a
 * header, and builds a request's URI, which may be null.
 */
using RestSharp;

namespace Peldera.SourceResolver.Infrastructure.HttpRequests;

public interface IRestClient
{
    Task<IRestResponse> ExecuteAsync(RestRequest request);
    Task<IRestResponse> ExecuteAsync(RestRequest request, string? username, string? password);
    void AddBasicAuthentication(RestRequest request, string? username, string? password);
    void RemoveHeader(RestRequest request, string header);
    Uri? BuildUri(RestRequest request);
}
