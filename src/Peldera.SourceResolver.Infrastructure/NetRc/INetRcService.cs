/*
 * Declares finding the netrc path and sending a RestSharp request through the project's own
 * HttpRequests.IRestClient, not RestSharp's.
 */
using RestSharp;
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace Peldera.SourceResolver.Infrastructure.NetRc;

public interface INetRcService
{
    string GetNetRcPath();
    Task<IRestResponse> RequestCall(HttpRequests.IRestClient httpClient, RestRequest request);
}
