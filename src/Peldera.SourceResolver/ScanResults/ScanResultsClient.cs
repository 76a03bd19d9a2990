/*
 * Uploads scan results to the results API over HTTP. Manifests and warnings always go as
 * concurrent chunked POSTs through the shared microservice REST client. Fingerprints and
 * dependencies take that route only when IsBrimeDor is set; otherwise each is sent as one JSON body,
 * streamed through an IHttpClientFactory client to a v2 route under a Polly retry policy. The
 * timeout, retry count and chunk size are read once from configuration in the constructor, and
 * both routes use them.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.MicroserviceCommunication;
using Peldera.MicroserviceCommunication.ApiClient;
using Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions;
using Peldera.MicroserviceCommunication.ApiClient.NewtonsoftJson;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;
using Peldera.SourceResolver.ScanResults.Exceptions;
using Microsoft.IO;
using MoreLinq;
using Polly;
using Polly.Retry;

namespace Peldera.SourceResolver.ScanResults;

public sealed class ScanResultsClient : IScanResultsClient
{
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
    private readonly IMicroserviceRestClient _microServiceRestClient;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IRequestHeadersCreator _requestHeadersCreator;
    private readonly IExtendedLogger _logger;
    private readonly TimeSpan _timeout;
    private readonly int _numberOfRetries;
    private readonly int _bulkSize;
    private static readonly JsonSerializerOptions JsonSerializerOptions;
    private static readonly RecyclableMemoryStreamManager MemoryStreamManager;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;

    /// <summary>
    /// The serializer options and stream manager are built once and shared by every instance. The
    /// options drop null properties from the JSON, and the single manager lets pooled buffers be
    /// reused across uploads.
    /// </summary>
    static ScanResultsClient()
    {
        JsonSerializerOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
        MemoryStreamManager = new RecyclableMemoryStreamManager();
    }

    public ScanResultsClient(ISourceResolverConfiguration sourceResolverConfiguration,
        IMicroserviceRestClient microServiceRestClient, IHttpClientFactory httpClientFactory, IRequestHeadersCreator requestHeadersCreator, IExtendedLogger logger)
    {
        _microServiceRestClient = microServiceRestClient;
        _httpClientFactory = httpClientFactory;
        _requestHeadersCreator = requestHeadersCreator;
        _logger = logger;
        _sourceResolverConfiguration = sourceResolverConfiguration;
        _timeout = TimeSpan.FromSeconds(_sourceResolverConfiguration.ScanResultsClientTimeoutInSeconds);
        _numberOfRetries = _sourceResolverConfiguration.ScanResultsClientNumberOfRetries;
        _bulkSize = _sourceResolverConfiguration.ScanResultsPostInChunks;

        // Retries on HttpRequestException or any non-success status, pausing a fixed 50 ms each
        // time; with 3 retries a call makes at most 4 attempts. A timeout from HttpClient surfaces
        // as TaskCanceledException, which this policy does not handle, so it is not retried.
        _retryPolicy = Policy
            .Handle<HttpRequestException>()
            .OrResult<HttpResponseMessage>(r => r.IsSuccessStatusCode == false)
            .WaitAndRetryAsync(
            _numberOfRetries,
            _ => TimeSpan.FromMilliseconds(50),
            (result, timeSpan, retryCount, _) =>
            {
                // When the attempt threw instead of returning a response, Result is null and the
                // status prints as empty.
                logger.Warning($"Request failed with {result.Result?.StatusCode}. Waiting {timeSpan} before next retry. Retry attempt {retryCount}");
                result.Result?.Dispose();
            }
        );
    }

    public async Task PostManifestsAsync(Guid scanId, IEnumerable<ManifestDto> manifests)
    {
        Ensure.That("scanId should not be empty", scanId != Guid.Empty);
        // Any() enumerates the sequence once and chunking enumerates it again, so the sequence
        // must yield the same items when read twice.
        Ensure.That("manifests should not be empty", manifests.Any());
        await PostInChunks($"{scanId}/manifests", manifests, _bulkSize);
    }

    public async Task PostFingerprintsAsync(Guid scanId, IEnumerable<FingerprintDto> fingerprints)
    {
        Ensure.That("scanId should not be empty", scanId != Guid.Empty);
        Ensure.That("fingerprints should not be empty", fingerprints.Any());

        // With IsBrimeDor, fingerprints use the chunked route; otherwise the whole collection goes in
        // one streamed request to the v2 route.
        if (_sourceResolverConfiguration.IsBrimeDor)
        {
            await PostInChunks($"{scanId}/fingerprints", fingerprints, _bulkSize);
            return;
        }
        
        await PostStreamingWithRetries($"v2/{scanId}/fingerprints", fingerprints);
    }

    public async Task PostWarningsAsync(Guid scanId, IEnumerable<RiskReportWarningDto> warnings)
    {
        Ensure.That("scanId should not be empty", scanId != Guid.Empty);
        Ensure.That("warnings should not be empty", warnings.Any());
        await PostInChunks($"{scanId}/warnings", warnings, _bulkSize);
    }

    public async Task PostDependenciesAsync(Guid scanId, IEnumerable<DependencyDto> dependencies)
    {
        Ensure.That("scanId should not be empty", scanId != Guid.Empty);
        Ensure.That("dependencies should not be empty", dependencies.Any());
        
        if (_sourceResolverConfiguration.IsBrimeDor)
        {
            await PostInChunks($"{scanId}/dependencies", dependencies, _bulkSize);
            return;
        }
        
        await PostStreamingWithRetries($"v2/{scanId}/dependencies", dependencies);
    }

    public async Task PostCopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId)
    {
        Ensure.That("sourceScanId should not be empty", sourceScanId != Guid.Empty);
        Ensure.That("targetScanId should not be empty", targetScanId != Guid.Empty);

        var requestData = new { sourceScanId, targetScanId };
        await _microServiceRestClient
                .TimeoutAfter(_timeout)
                .WithRetries(_numberOfRetries)
                .UseNewtonsoftJson()
                .UseServiceAuthentication()
                .Post(_sourceResolverConfiguration.ScanResultsApi, "/copy-evidences-delta-scan", requestData);
    }

    /// <summary>
    /// Splits the items into arrays of at most bulkSize and posts all chunks at once, each with its
    /// own timeout and retries. For example, 2,500 items with a bulk size of 1,000 become three
    /// concurrent POSTs of 1,000, 1,000 and 500. A bulk size below 1 makes Chunk throw, and the
    /// awaited WhenAll throws if any POST fails.
    /// </summary>
    private async Task PostInChunks<T>(string resource, IEnumerable<T> objectsToPost, int bulkSize = int.MaxValue)
    {
        await Task.WhenAll(objectsToPost.Chunk(bulkSize).Select(bulk => _microServiceRestClient
            .TimeoutAfter(_timeout)
            .WithRetries(_numberOfRetries)
            .UseNewtonsoftJson()
            .UseServiceAuthentication()
            .Post(_sourceResolverConfiguration.ScanResultsApi, resource, bulk)));
    }

    private async Task PostStreamingWithRetries<T>(string resource, IEnumerable<T> objectsToPost)
    {
        // Each attempt calls PostStreaming again, so the body is serialized afresh and a new
        // request message is built, since a sent request cannot be reused.
        using var response = await _retryPolicy.ExecuteAsync(() => PostStreaming(resource, objectsToPost));

        // A response that still fails after the last retry is logged with its status and body,
        // and its status is thrown to the caller as on the chunked route.
        if (response.IsSuccessStatusCode == false)
        {
            var content = await response.Content.ReadAsStringAsync();
            var additionalData = new
            {
                HttpStatusCode = response.StatusCode.ToString(),
                responseContent = content
            };

            _logger.Error("An error occur while calling:" + _sourceResolverConfiguration.ScanResultsApi + "/" + resource, additionalData: additionalData);
            response.EnsureSuccessStatusCode();
        }
    }

    private async Task<HttpResponseMessage> PostStreaming<T>(string resource, IEnumerable<T> objectsToPost)
    {
        using var httpClient = _httpClientFactory.CreateClient();

        // The relative resource passed as the request URI is resolved against this base address.
        httpClient.BaseAddress = new Uri(_sourceResolverConfiguration.ScanResultsApi);
        httpClient.Timeout = _timeout;

        await using var memoryStream = MemoryStreamManager.GetStream();
        // The whole collection is serialized into pooled memory before sending, so the request
        // body is a complete, seekable stream.
        await JsonSerializer.SerializeAsync(memoryStream, objectsToPost, JsonSerializerOptions);
        // Serialization leaves the position at the end; without rewinding, StreamContent would
        // send an empty body.
        memoryStream.Seek(0, SeekOrigin.Begin);

        var streamContent = new StreamContent(memoryStream);
        streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

        var httpRequestMessage = new HttpRequestMessage(
            method: HttpMethod.Post,
            requestUri: resource)
        {
            Content = streamContent
        };
        
        // Correlation headers may be null, in which case only the authentication-type header is
        // sent. That header overwrites any correlation entry with the same key.
        var headers = _requestHeadersCreator.CreateCorrelationHeaders() ?? new Dictionary<string, string>();
        headers["Lordavio-Authentication-Type"] = AuthenticationTypes.Service;
        
        foreach(var header in headers)
        {
            httpRequestMessage.Headers.TryAddWithoutValidation(header.Key, header.Value);  
        }

        return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseHeadersRead);
    }
}
