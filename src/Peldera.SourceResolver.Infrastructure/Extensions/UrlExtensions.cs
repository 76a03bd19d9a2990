using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using RestSharp;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Infrastructure.Extensions;

public static class UrlExtensions
{
    private const int UrlCheckTimeoutMilliseconds = 10_000;

    /// <summary>
    /// True when the text is not an absolute http(s) URL.
    /// </summary>
    public static bool IsInvalidUrl(this string url, IExtendedLogger logger)
    {
        var valid = Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        if (!valid)
        {
            logger.Info($"Invalid url: '{url}'");
        }

        return !valid;
    }

    /// <summary>
    /// True when the URL gives no answer within the timeout, or its answer is judged a failure.
    /// </summary>
    public static async Task<bool> IsUrlUnreachableWithTimeout(this IRestClient restClient, Func<IRestResponse, string, bool> isFailure,
        IExtendedLogger logger, string url, Method method)
    {
        try
        {
            var response = await restClient.ExecuteAsync(new RestRequest(url, method) { Timeout = UrlCheckTimeoutMilliseconds });
            if (response.ResponseStatus == ResponseStatus.Completed)
            {
                return isFailure(response, url);
            }

            logger.Info($"Url '{url}' is unreachable: {response.ErrorMessage}");
        }
        catch (Exception exception)
        {
            logger.Info($"Url '{url}' is unreachable", exception);
        }

        return true;
    }
}
