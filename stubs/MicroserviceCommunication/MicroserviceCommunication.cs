/*
 * Stand-in for the maker's Peldera.MicroserviceCommunication library (not served by any registry):
 * the request-header creator and a REST client that POSTs JSON with Newtonsoft.Json over
 * HttpClient, with the timeout, retries and service authentication header its callers configure.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Peldera.MicroserviceCommunication
{
    public static class AuthenticationTypes
    {
        public const string Service = "Service";
    }

    public interface IRequestHeadersCreator
    {
        Dictionary<string, string> CreateAllHeaders();
        Dictionary<string, string> CreateCorrelationHeaders();
        KeyValuePair<string, string> CreateBasicAuthenticationHeader();
    }

    public interface IMicroserviceRestClient
    {
        TimeSpan Timeout { get; }
        int Retries { get; }
        IReadOnlyDictionary<string, string> Headers { get; }

        IMicroserviceRestClient With(TimeSpan timeout, int retries, IReadOnlyDictionary<string, string> headers);

        Task Post(string baseUrl, string resource, object body);
    }

    public sealed class MicroserviceRestClient(IRequestHeadersCreator requestHeadersCreator) : IMicroserviceRestClient
    {
        public TimeSpan Timeout { get; private init; } = TimeSpan.FromSeconds(100);
        public int Retries { get; private init; }
        public IReadOnlyDictionary<string, string> Headers { get; private init; } = new Dictionary<string, string>();

        public IMicroserviceRestClient With(TimeSpan timeout, int retries, IReadOnlyDictionary<string, string> headers) =>
            new MicroserviceRestClient(requestHeadersCreator) { Timeout = timeout, Retries = retries, Headers = headers };

        public async Task Post(string baseUrl, string resource, object body)
        {
            using var httpClient = new HttpClient { Timeout = Timeout };
            var uri = $"{baseUrl.TrimEnd('/')}/{resource.TrimStart('/')}";

            for (var attempt = 0; ; attempt++)
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
                };
                foreach (var header in Headers.Concat(requestHeadersCreator.CreateCorrelationHeaders() ?? []))
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                try
                {
                    using var response = await httpClient.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    return;
                }
                catch (HttpRequestException) when (attempt < Retries)
                {
                }
            }
        }
    }
}

namespace Peldera.MicroserviceCommunication.ApiClient
{
    public static class MicroserviceRestClientAuthenticationExtensions
    {
        public static IMicroserviceRestClient UseServiceAuthentication(this IMicroserviceRestClient client) =>
            client.With(client.Timeout, client.Retries,
                new Dictionary<string, string>(client.Headers) { ["Lordavio-Authentication-Type"] = AuthenticationTypes.Service });
    }
}

namespace Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions
{
    public static class MicroserviceRestClientStateExtensions
    {
        public static IMicroserviceRestClient TimeoutAfter(this IMicroserviceRestClient client, TimeSpan timeout) =>
            client.With(timeout, client.Retries, client.Headers);

        public static IMicroserviceRestClient WithRetries(this IMicroserviceRestClient client, int retries) =>
            client.With(client.Timeout, retries, client.Headers);
    }
}

namespace Peldera.MicroserviceCommunication.ApiClient.NewtonsoftJson
{
    public static class MicroserviceRestClientNewtonsoftJsonExtensions
    {
        /// <summary>
        /// Bodies are always written with Newtonsoft.Json here.
        /// </summary>
        public static IMicroserviceRestClient UseNewtonsoftJson(this IMicroserviceRestClient client) => client;
    }
}
