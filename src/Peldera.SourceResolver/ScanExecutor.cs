/*
 * Runs a scan as a fixed pipeline over the current project context. The folder is listed, timed
 * under a metric, and fingerprints are added. Manifest configurations are generated, configuration
 * files are applied, and dependencies are resolved, filtered by the ignore flags and aggregated
 * with the private-dependency package info. The abstract delta-scan analysis runs between applying
 * configurations and resolving. Only when it reports a potential delta scan is a hash of the
 * manifests and configuration files passed to the abstract store step. The same metadata objects
 * pass through every step and can gain SHA-1 values late.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.DeltaScan;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;
using Peldera.SourceResolver.Infrastructure.DeltaScan;
using Peldera.SourceResolver.Infrastructure.DeltaScanContextConfiguration;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.Interfaces.DeltaScan;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.Interfaces.FingerprintsParser;
using Peldera.SourceResolver.Interfaces.PredictScanTime;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.ScaResolverResults;

namespace Peldera.SourceResolver;

/// <summary>
/// Runs one scan of the project in the current project context: lists and fingerprints its files,
/// has each package manager's analyzer pick its manifests, applies the configuration files, runs
/// the resolvers and puts the results together. The delta-scan steps are left to the host.
/// </summary>
public abstract class ScanExecutor : IScanExecutor
{
    private const int DeltaScanTtlInDays = 7;

    private readonly IExtendedLogger _logger;
    private readonly IFolderAnalyzer _folderAnalyzer;
    private readonly IPredictScanTimeService _predictScanTimeService;
    private readonly IProjectContextProvider _projectContextProvider;
    private readonly IResolutionResultsAggregator _resultsAggregator;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IDependencyResolvingService _dependencyResolvingService;
    private readonly IResolutionConfigurationGenerator _configurationGenerator;
    private readonly IDependencyResolutionConfigurationManager _configurationManager;
    private readonly IFingerprintsFileParser _fingerprintsFileParser;
    /// <summary>
    /// Read only after ApplyConfigurations. Its list feeds both the delta-scan analysis and the
    /// stored hash.
    /// </summary>
    private readonly IConfigurationFileMetadataProvider _configurationFileMetadataProvider;
    /// <summary>
    /// Used only to compute SHA-1 values still missing from manifest files before hashing.
    /// </summary>
    private readonly IFingerprintService _fingerprintService;

    protected ScanExecutor(IExtendedLogger logger,
        IFolderAnalyzer folderAnalyzer,
        IScaResolverChecker scaResolverChecker,
        IPredictScanTimeService predictScanTimeService,
        IProjectContextProvider projectContextProvider,
        IResolutionResultsAggregator resultsAggregator,
        IExecutionTimeCollector executionTimeCollector,
        IDependencyResolvingService dependencyResolvingService,
        IResolutionConfigurationGenerator configurationGenerator,
        IDependencyResolutionConfigurationManager configurationManager,
        IFingerprintsFileParser fingerprintsFileParser,
        IDeltaScanContextProvider deltaScanContextProvider,
        IDeltaScanAnalyzer deltaScanAnalyzer,
        IDeltaScanResolverPublicClient deltaScanResolverPublicClient,
        IConfigurationFileMetadataProvider configurationFileMetadataProvider,
        IFingerprintService fingerprintService)
    {
        _logger = logger;
        _folderAnalyzer = folderAnalyzer;
        _predictScanTimeService = predictScanTimeService;
        _projectContextProvider = projectContextProvider;
        _resultsAggregator = resultsAggregator;
        _executionTimeCollector = executionTimeCollector;
        _dependencyResolvingService = dependencyResolvingService;
        _configurationGenerator = configurationGenerator;
        _configurationManager = configurationManager;
        _fingerprintsFileParser = fingerprintsFileParser;
        _configurationFileMetadataProvider = configurationFileMetadataProvider;
        _fingerprintService = fingerprintService;
    }

    public async Task<SourceResolverResult> ScanProjectAsync(IReadOnlyCollection<ExecutionEnvironment> executionEnvironments)
    {
        var projectContext = _projectContextProvider.GetProjectContext();
        // The context deconstructs into path and arguments, and the context itself is kept for its
        // private-dependency info.
        var (projectPath, scanArguments) = projectContext;

        // Folder analysis is synchronous, so it is wrapped in a completed task to have its
        // duration collected under the folder-analyzer metric.
        var metadata = await _executionTimeCollector.CollectExecutionTimeAsync(
            () => Task.FromResult(_folderAnalyzer.AnalyzeFolder(projectPath, scanArguments)), MetricNames.FolderAnalyzerTime);
        // Fingerprints go onto the same metadata objects that the later steps and the delta-scan
        // hash read.
        _fingerprintsFileParser.AddFingerprints(projectPath, metadata);

        var (configurations, configurationFiles) =
            await _configurationGenerator.GenerateConfigurations(projectPath, metadata, scanArguments.UseQuickAnalysis);
        _logger.Info($"Found {configurations.Count} manifest files; expected scan time {_predictScanTimeService.PredictScanTime(metadata, configurations)}.");

        await _configurationManager.ApplyConfigurations(projectPath, executionEnvironments, configurationFiles);
        var configurationFilesMetadata = _configurationFileMetadataProvider.GetConfigurationFilesMetadata();

        // Runs before resolution, so the analysis sees configurations but no results. Its info
        // later decides whether a hash is stored.
        var deltaScanInfo = await DeltaScanAnalyzerStep(metadata, configurations, configurationFiles, configurationFilesMetadata);

        var dependencyResolutionResults = await _dependencyResolvingService.ResolveDependencies(projectPath, configurations);
        // Each list is replaced by a filtered copy. A provided dependency is dropped when
        // IgnoreProvidedDependencies is set, and a development dependency when the matching flag
        // is set. For example, with IgnoreDevDependencies true and IgnoreTestDependencies false, a
        // Maven development dependency is kept and a non-Maven one is dropped.
        foreach (var result in dependencyResolutionResults)
        {
            // Maven marks its test scope as development, so that is what --ignore-test-dependencies drops there.
            result.Dependencies = result.Dependencies.Where(dependency => !(dependency.IsProvidedDependency && scanArguments.IgnoreProvidedDependencies)
                && !(dependency.IsDevelopment && (dependency.ResolvingModuleType is ResolvingModuleType.Maven or ResolvingModuleType.MavenDependencyTree
                    ? scanArguments.IgnoreTestDependencies : scanArguments.IgnoreDevDependencies))).ToList();
        }

        // The package fields stay null when the context has no private-dependency info.
        var privateDependencyInfo = projectContext.PrivateDependencyInfo;
        var scanResult = _resultsAggregator.Aggregate(new ScanMetadata
        {
            PackageName = privateDependencyInfo?.PrivateDependencyName,
            PackageType = privateDependencyInfo?.PrivateDependencyType,
            PackageVersion = privateDependencyInfo?.PrivateDependencyVersion
        }, metadata, dependencyResolutionResults);

        // DeltaScanInfoDetails is read without a null check, so the analysis step must always fill
        // it.
        if (deltaScanInfo.DeltaScanInfoDetails.PotentialDeltaScan)
        {
            // Manifests are matched by relative path, so several configurations for one manifest
            // count once.
            var manifests = configurations.Select(configuration => configuration.ManifestFileRelativePath).ToHashSet();
            var manifestFiles = metadata.Where(file => manifests.Contains(file.RelativePath)).ToList();
            // Missing SHA-1 values are computed by reading the file, and values set earlier by the
            // fingerprints parser are reused. The values written here stay on the shared metadata
            // objects.
            manifestFiles.ForEach(file => file.Sha1 ??= _fingerprintService.GetFileMetadata(projectPath, file.RelativePath).Sha1);
            var hash = DeltaScanAnalyzer.GetHash(manifestFiles.Concat(configurationFilesMetadata));
            // The step's boolean result is ignored, so a failed store leaves the returned scan
            // result unchanged.
            await DeltaScanStoreStep(scanArguments.ProjectId, scanArguments.ScanId, hash, DeltaScanTtlInDays);
        }

        return scanResult;
    }

    protected abstract Task<DeltaScanInfo> DeltaScanAnalyzerStep(IReadOnlyCollection<FileMetadata> metadata,
        IReadOnlyCollection<ManifestResolvingConfiguration> dependencyResolutionConfigurations, List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata);

    /// <summary>
    /// Receives the project and scan ids from the scan arguments, the manifest hash and the
    /// seven-day TTL.
    /// </summary>
    protected abstract Task<bool> DeltaScanStoreStep(Guid projectId, Guid scanId, string hash, int ttlInDays);
}
