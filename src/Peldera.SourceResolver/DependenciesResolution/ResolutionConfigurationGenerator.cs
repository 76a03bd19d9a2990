/*
 * Filters the analyzed files to those matched by any package manager's patterns. It then runs the
 * selected options analyzers one after another over that shared list, timing each run, and merges
 * their output into per-manifest configurations and distinct configuration files.
 */
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.DependenciesResolution;

/// <summary>
/// Hands the files that any package manager's patterns match to each options analyzer (only the
/// quick ones when quick analysis is asked for) and gathers their per-file options and
/// configuration files.
/// </summary>
public sealed class ResolutionConfigurationGenerator(
    IEnumerable<IResolutionConfiguration> resolutionConfigurations,
    IEnumerable<IResolveOptionsAnalyzer> resolveOptionsAnalyzers,
    IExecutionTimeCollector executionTimeCollector) : IResolutionConfigurationGenerator
{
    public async Task<(IReadOnlyCollection<ManifestResolvingConfiguration> Configurations, List<string> ConfigurationFiles)> GenerateConfigurations(
        string projectPath, IReadOnlyCollection<FileMetadata> metadata, bool useQuickAnalysis)
    {
        // Patterns of all package managers are pooled, so each analyzer is also handed the other
        // managers' files.
        var patterns = resolutionConfigurations.SelectMany(configuration => configuration.SupportedFilePatterns.Patterns).ToList();
        var relativeFilePaths = metadata.Select(file => file.RelativePath)
            .Where(relativePath => patterns.Any(pattern => FileNameMatcher.IsMatch(relativePath, pattern)))
            .ToList();

        var configurations = new List<ManifestResolvingConfiguration>();
        var configurationFiles = new List<string>();

        // Without quick analysis every analyzer runs; with it, only those whose IsQuickAnalyzer is
        // true.
        foreach (var analyzer in resolveOptionsAnalyzers.Where(analyzer => !useQuickAnalysis || analyzer.IsQuickAnalyzer))
        {
            var resolutionConfiguration = await executionTimeCollector.CollectExecutionTimeAsync(
                () => analyzer.GenerateResolveOptions(relativeFilePaths, projectPath), MetricNames.ResolveOptionsAnalyzerTime);

            // Entries from different analyzers for the same manifest are all kept, and each
            // becomes its own ManifestResolvingConfiguration.
            configurations.AddRange(resolutionConfiguration.FileResolveConfigurations
                .Select(file => new ManifestResolvingConfiguration(file.Key, file.Value)));
            configurationFiles.AddRange(resolutionConfiguration.ConfigurationFiles);
        }

        // Only the configuration files are made distinct. A non-empty list makes DeltaScanAnalyzer
        // mark the scan as not a potential delta scan.
        return (configurations, configurationFiles.Distinct().ToList());
    }
}
