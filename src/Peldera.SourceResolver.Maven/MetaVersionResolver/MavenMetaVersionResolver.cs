/*
 * Replaces LATEST and RELEASE meta-versions in parsed Maven tree rows with concrete versions read
 * from the artifact's maven-metadata.xml on Maven Central. ResolveMetaVersions visits only rows
 * whose version is exactly one of those two words. A row is overwritten only when a version was
 * found, so a failed lookup leaves the meta-version in place. Lookups use a static cache keyed by
 * group, artifact and meta-version, which stores only successes, so failures are retried later.
 * Network and parse errors are logged and become null rather than being thrown.
 */
using System.Collections.Concurrent;
using System.Xml;
using System.Xml.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Maven.Models;
using RestSharp;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Maven.MetaVersionResolver;

internal sealed class MavenMetaVersionResolver : IMavenMetaVersionResolver
{
    private const string LatestMetaVersion = "LATEST";
    private const string ReleaseMetaVersion = "RELEASE";
    private const string MavenCentralRepositoryUrl = "https://repo.maven.apache.org/maven2";

    /// <summary>
    /// Static and concurrent: shared across all instances for the process lifetime, with no
    /// eviction.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> ResolvedVersionsCache = new();

    private readonly IRestClient _restClient;
    private readonly IExtendedLogger _logger;

    public MavenMetaVersionResolver(IRestClient restClient, IExtendedLogger logger)
    {
        _restClient = restClient;
        _logger = logger;
    }

    public async Task ResolveMetaVersions(IReadOnlyCollection<MavenTextTreeRow> rows, CancellationToken cancellationToken)
    {
        var metaVersionsRows = rows.Where(IsMetaVersion);

        foreach (var row in metaVersionsRows)
        {
            // Cancellation is checked only between rows; the HTTP request does not receive the
            // token, so an in-flight lookup is not cancelled by it.
            cancellationToken.ThrowIfCancellationRequested();
            var resolvedVersion = await ResolveVersion(row.GroupId, row.ArtifactId, row.Version);
            if (resolvedVersion != null)
            {
                row.Version = resolvedVersion;
            }
        }
    }

    public bool ContainsMetaVersions(IReadOnlyCollection<MavenTextTreeRow> rows)
    {
        return rows.Any(IsMetaVersion);
    }

    private static bool IsMetaVersion(MavenTextTreeRow row)
    {
        // Exact, case-sensitive match, so lowercase "latest" is treated as an ordinary version.
        return row.Version is LatestMetaVersion or ReleaseMetaVersion;
    }

    private async Task<string?> ResolveVersion(string groupId, string artifactId, string metaVersion)
    {
        var cacheKey = $"{groupId}:{artifactId}:{metaVersion}";

        // Rows with the same coordinates and meta-version share one request; two concurrent misses
        // can both fetch, and TryAdd keeps the first value.
        if (ResolvedVersionsCache.TryGetValue(cacheKey, out var cachedVersion))
        {
            return cachedVersion;
        }

        var resolvedVersion = await TryFetchFromRepository(groupId, artifactId, metaVersion);
        if (resolvedVersion != null)
        {
            ResolvedVersionsCache.TryAdd(cacheKey, resolvedVersion);
        }

        return resolvedVersion;
    }

    private async Task<string?> TryFetchFromRepository(string groupId, string artifactId, string metaVersion)
    {
        try
        {
            var url = BuildMetadataUrl(groupId, artifactId);
            // The request timeout of 2000 is in milliseconds.
            var request = new RestRequest(url, Method.GET)
            {
                Timeout = 2000
            };
            var response = await _restClient.ExecuteAsync(request);

            // A non-success status or blank body is logged at Info and gives null; exceptions
            // below are logged only at Debug.
            if (!response.IsSuccessful || string.IsNullOrWhiteSpace(response.Content))
            {
                _logger.Info($"Failed to resolve Maven meta-version '{metaVersion}' for {groupId}:{artifactId} from {MavenCentralRepositoryUrl}");
                return null;
            }

            return ExtractVersion(response.Content, metaVersion);
        }
        catch (Exception ex)
        {
            _logger.Debug($"Failed to resolve Maven meta-version '{metaVersion}' for {groupId}:{artifactId} from {MavenCentralRepositoryUrl}: {ex.Message}");
            return null;
        }
    }

    private static string BuildMetadataUrl(string groupId, string artifactId)
    {
        // For example, groupId "org.foo" and artifactId "bar" give the base URL followed by
        // "/org/foo/bar/maven-metadata.xml"; dots in the artifactId are kept.
        return MavenCentralRepositoryUrl+"/"+groupId.Replace('.', '/')+"/"+artifactId+"/maven-metadata.xml";
    }

    private static string? ExtractVersion(string metadataXml, string metaVersion)
    {
        // Any meta-version other than LATEST reads the release element; only the two recognised
        // words reach this point.
        var elementName = metaVersion == LatestMetaVersion ? "latest" : "release";

        try
        {
            // A document containing a DTD raises XmlException, which is caught below and gives
            // null; with no resolver, external resources are not fetched.
            var xmlSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };

            using var stringReader = new StringReader(metadataXml);
            using var xmlReader = XmlReader.Create(stringReader, xmlSettings);

            var doc = XDocument.Load(xmlReader);
            // A missing root, versioning or target element gives null through the null-conditional
            // chain, and so does a blank value.
            var version = doc.Root?.Element("versioning")?.Element(elementName)?.Value;

            return string.IsNullOrWhiteSpace(version) ? null : version;
        }
        catch (XmlException)
        {
            return null;
        }
    }
}
