/*
 * Stores a scan's evidences through the results API: maps the SourceResolverResult to the results
 * DTOs and hands each kind whole to IScanResultsClient, which splits it into requests by its own rule.
 * A kind with nothing to post is skipped, since the client refuses empty collections.
 */
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

namespace Peldera.SourceResolver.ScanResults;

public sealed class ScanResultsProvider(IScanResultsClient scanResultsClient) : IScanResultsProvider
{
    /// <summary>
    /// Posts the four kinds one after another in this order; if one post throws, the kinds after it
    /// are not posted.
    /// </summary>
    public async Task StoreEvidencesAsync(Guid scanId, SourceResolverResult scanResult)
    {
        // Read three times below, once each for manifests, warnings and dependencies.
        var results = scanResult.DependencyResolutionResults;
        // One manifest per resolution result, with its module type and status written as enum
        // member names.
        await PostUnlessEmpty(results.Select(ToManifest), items => scanResultsClient.PostManifestsAsync(scanId, items));
        await PostUnlessEmpty(ToFingerprints(scanResult.AnalyzedFiles), items => scanResultsClient.PostFingerprintsAsync(scanId, items));
        // Only results whose Message holds non-whitespace text become warnings, so a null Message
        // is skipped.
        await PostUnlessEmpty(results.Where(result => !string.IsNullOrWhiteSpace(result.Message)).Select(ToWarning),
            items => scanResultsClient.PostWarningsAsync(scanId, items));
        // Flattens every result's dependencies into one collection, and each one carries the
        // manifest path of its own result.
        await PostUnlessEmpty(results.SelectMany(ToDependencies), items => scanResultsClient.PostDependenciesAsync(scanId, items));
    }

    /// <summary>
    /// A delta scan keeps the reference scan's manifests and dependencies (copied by
    /// CopyScanEvidencesDeltaScanAsync), so only the fingerprints of its own files are stored.
    /// </summary>
    public Task StoreEvidencesDeltaScanAsync(Guid scanId, SourceResolverResult scanResult) =>
        PostUnlessEmpty(ToFingerprints(scanResult.AnalyzedFiles), items => scanResultsClient.PostFingerprintsAsync(scanId, items));

    /// <summary>
    /// Passes straight to the client, with no mapping and no empty check.
    /// </summary>
    public Task CopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId) =>
        scanResultsClient.PostCopyScanEvidencesDeltaScanAsync(sourceScanId, targetScanId);

    private static async Task PostUnlessEmpty<T>(IEnumerable<T> items, Func<T[], Task> post)
    {
        // Runs the lazy query once, so the count check and the post see the same items.
        var all = items.ToArray();
        if (all.Length > 0)
        {
            await post(all);
        }
    }

    private static ManifestDto ToManifest(DependencyResolutionResult result) => new()
    {
        FilePath = result.PackageManagerFile,
        ResolvingModuleType = result.ResolvingModuleType.ToString(),
        Status = result.DependencyResolverStatus.ToString()
    };

    private static RiskReportWarningDto ToWarning(DependencyResolutionResult result) => new()
    {
        FilePath = result.PackageManagerFile,
        Status = result.DependencyResolverStatus.ToString(),
        Message = result.Message
    };

    /// <summary>
    /// Files whose Sha1 is null or empty are dropped, and every fingerprint that is kept has Type
    /// set to the Sha1 member name.
    /// </summary>
    private static IEnumerable<FingerprintDto> ToFingerprints(IEnumerable<FileMetadata> files) => files
        .Where(file => !string.IsNullOrEmpty(file.Sha1))
        .Select(file => new FingerprintDto
        {
            FilePath = file.RelativePath, Size = file.Size, Type = FingerprintType.Sha1.ToString(), Value = file.Sha1
        });

    /// <summary>
    /// Builds each dependency's Parents by inverting the Children edges within this one result.
    /// Example: A@1 has children B@2 and C@3, and B@2 has child C@3. The lookup then gives C@3 →
    /// A@1, B@2 and B@2 → A@1, while A@1 gets an empty list because a lookup returns nothing for a
    /// missing key.
    /// </summary>
    private static IEnumerable<DependencyDto> ToDependencies(DependencyResolutionResult result)
    {
        // Materialized so the lookup pass and the DTO pass read the same dependencies.
        var dependencies = result.Dependencies.ToList();
        var parents = dependencies
            .SelectMany(dependency => dependency.Children.Select(child => (Child: IdOf(child), Parent: IdOf(dependency.Id))))
            .ToLookup(pair => pair.Child, pair => pair.Parent);

        // Distinct on Parents drops a parent id that appears more than once, while Children keep
        // their order and any duplicates. A null AdditionalData leaves GroupId, ArtifactId and
        // ResolvedUrl null.
        return dependencies.Select(dependency => new DependencyDto
        {
            Id = IdOf(dependency.Id),
            Name = dependency.Id.Name,
            Version = dependency.Id.Version,
            ManifestFilePath = result.PackageManagerFile,
            ResolvingModuleType = dependency.ResolvingModuleType.ToString(),
            IsDirect = dependency.IsDirect,
            IsDevelopment = dependency.IsDevelopment,
            IsPrivate = dependency.IsPrivate,
            IsProvidedDependency = dependency.IsProvidedDependency,
            GroupId = dependency.AdditionalData?.GroupId,
            ArtifactId = dependency.AdditionalData?.ArtifactId,
            ResolvedUrl = dependency.AdditionalData?.ResolvedUrl,
            Parents = parents[IdOf(dependency.Id)].Distinct().ToList(),
            Children = dependency.Children.Select(IdOf).ToList()
        });
    }

    private static string IdOf(ResolvedDependencyId id) => $"{id.Name}@{id.Version}";
}
