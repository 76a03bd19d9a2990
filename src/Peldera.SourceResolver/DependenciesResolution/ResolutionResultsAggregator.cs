/*
 * Reports metrics for every resolution result, then wraps the scan metadata, analyzed files and
 * results into one SourceResolverResult. The collections go in as the same references it was
 * given.
 */
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.DependenciesResolution;

/// <summary>
/// Puts the scan's parts into one result and reports each manifest's status and dependency count.
/// </summary>
public sealed class ResolutionResultsAggregator(IResultsDataCollector resultsDataCollector) : IResolutionResultsAggregator
{
    public SourceResolverResult Aggregate(ScanMetadata scanMetadata, IReadOnlyCollection<FileMetadata> analyzedFiles,
        IReadOnlyCollection<DependencyResolutionResult> dependencyResolutionResults)
    {
        foreach (var result in dependencyResolutionResults)
        {
            // Each metric is tagged with the result's ResolvingModuleType as the package manager
            // name.
            var packageManager = result.ResolvingModuleType.ToString();
            resultsDataCollector.CollectResultStatusForManifestFile(MetricNames.ManifestFileResolverStatus, result.PackageManagerFile,
                result.DependencyResolverStatus.ToString(), result.Message, packageManager);
            // Count() walks the dependencies when they are not a collection.
            resultsDataCollector.CollectCounterForManifestFile(MetricNames.DependenciesFromManifestFile, result.PackageManagerFile,
                result.Dependencies.Count(), packageManager);
        }

        // Counts results, not distinct manifests: a manifest with two results, or with the same
        // path configured twice, adds two.
        resultsDataCollector.CollectSimpleCounter(MetricNames.ManifestFilesFound, dependencyResolutionResults.Count);

        return new SourceResolverResult
        {
            ScanMetadata = scanMetadata,
            AnalyzedFiles = analyzedFiles,
            DependencyResolutionResults = dependencyResolutionResults
        };
    }
}
