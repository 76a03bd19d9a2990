/*
 * Wraps a RestSharp client so every request runs with the scan-wide combined cancellation token
 * and the configured proxy, and adds helpers for basic authentication, header removal and URI
 * building. The underlying client, and with it the proxy, is created once in the constructor, so a
 * proxy change takes effect only in a new instance.
 */
using System.Linq;
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using RestSharp;
using RestSharp.Authenticators;

namespace Peldera.SourceResolver.Infrastructure.HttpRequests;

public sealed class RestClient : IRestClient
{
    private readonly IClientProxyService _clientProxy;
    private readonly RestSharp.IRestClient _httpClient;
    private readonly CancellationTokenContext _scanCancellationToken;

    public RestClient(ICancellationTokenProvider cancellationTokenProvider, IClientProxyService clientProxy)
    {
        _clientProxy = clientProxy;
        // Must run after _clientProxy is assigned, because CreateHttpClient reads it to set the
        // proxy.
        _httpClient = CreateHttpClient();
        _scanCancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<IRestResponse> ExecuteAsync(RestRequest request)
    {
        return await _httpClient.ExecuteAsync(request, _scanCancellationToken.ScanCombinedCancellationToken);
    }

    /// <summary>
    /// The basic Authorization header is added to the request object itself before executing, so it
    /// stays on the request if the request is reused.
    /// </summary>
    public async Task<IRestResponse> ExecuteAsync(RestRequest request, string username, string password)
    {
        var authenticator = new HttpBasicAuthenticator(username, password);
        authenticator.Authenticate(_httpClient, request);
        return await ExecuteAsync(request);
    }

    public void AddBasicAuthentication(RestRequest request, string username, string password)
    {
        var authenticator = new HttpBasicAuthenticator(username, password);
        authenticator.Authenticate(_httpClient, request);
    }

    public void RemoveHeader(RestRequest request, string header)
    {
        // Matches the first parameter with exactly this name, of any parameter type, and removes
        // only that one.
        var foundHeader = request.Parameters.FirstOrDefault(a => a.Name == header);
        if (foundHeader != null)
        {
            request.Parameters.Remove(foundHeader);
        }
    }

    public Uri BuildUri(RestRequest request)
    {
        return _httpClient.BuildUri(request);
    }

    private RestSharp.RestClient CreateHttpClient()
    {
        var httpClient = new RestSharp.RestClient
        {
            Timeout = 15 * 1000, // 15 seconds timeout by default.. 
            Proxy = _clientProxy.GetClientProxy(),
        };
       
        return httpClient;
    }
}
