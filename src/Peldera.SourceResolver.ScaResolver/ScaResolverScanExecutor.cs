/*
 * Runs the base scan pipeline with two delta-scan steps. Each step acts only when the
 * configuration's IsBrimeDor flag and the scan arguments' DeltaScanOnPrem flag are both true. The
 * constructor reads the project context once and initializes the delta-scan context before any
 * step runs. The analyzer step times the analysis, writes the result into the delta-scan context
 * and returns it. The store step posts a reference scan and returns the client's result, or
 * returns false when either flag is off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.DeltaScan;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;
using Peldera.SourceResolver.Infrastructure.DeltaScan;
using Peldera.SourceResolver.Infrastructure.DeltaScanContextConfiguration;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces.DeltaScan;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.Interfaces.FingerprintsParser;
using Peldera.SourceResolver.Interfaces.PredictScanTime;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.ScaResolverResults;

namespace Peldera.SourceResolver.ScaResolver;

[ExcludeFromCodeCoverage]
public sealed class ScaResolverScanExecutor : ScanExecutor
{
    private readonly IExecutionTimeCollector _executionTimeCollector;

    private readonly IProjectContext _projectContext;

    private readonly IDeltaScanAnalyzer _deltaScanAnalyzer;

    private readonly IDeltaScanResolverPublicClient _deltaScanResolverPublicClient;

    private readonly IDeltaScanContextProvider _deltaScanContextProvider;

    /// <summary>
    /// Copied from IsBrimeDor once, at construction; ScaResolverConfiguration sets it to false, so
    /// with that configuration neither the analyzer nor the post runs.
    /// </summary>
    private readonly bool _isCxOne;

    public ScaResolverScanExecutor(
        IExtendedLogger logger,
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
        ISourceResolverConfiguration sourceResolverConfiguration,
        IConfigurationFileMetadataProvider configurationFileMetadataProvider,
        IFingerprintService fingerprintService
    ) : base(
        logger,
        folderAnalyzer,
        scaResolverChecker,
        predictScanTimeService,
        projectContextProvider,
        resultsAggregator,
        executionTimeCollector,
        dependencyResolvingService,
        configurationGenerator,
        configurationManager,
        fingerprintsFileParser,
        deltaScanContextProvider,
        deltaScanAnalyzer,
        deltaScanResolverPublicClient,
        configurationFileMetadataProvider,
        fingerprintService
    )
    {
        _executionTimeCollector = executionTimeCollector;
        // Resolved once here, so both steps read ScanArguments from the same project context
        // object for the whole life of the executor.
        _projectContext = projectContextProvider.GetProjectContext();

        _deltaScanContextProvider = deltaScanContextProvider;
        _deltaScanAnalyzer = deltaScanAnalyzer;
        _deltaScanResolverPublicClient = deltaScanResolverPublicClient;

        // Done in the constructor so that the context exists before DeltaScanAnalyzerStep fetches
        // it, updates it and sets it back.
        _deltaScanContextProvider.InitializeDeltaScanContext();
        _isCxOne = sourceResolverConfiguration.IsBrimeDor;
    }
    protected override async Task<DeltaScanInfo> DeltaScanAnalyzerStep(IReadOnlyCollection<FileMetadata> metadata, IReadOnlyCollection<ManifestResolvingConfiguration> dependencyResolutionConfigurations, List<string> configurationFiles, IReadOnlyCollection<FileMetadata> configurationFilesMetadata)
    {
        // This default is kept when the gate is closed. It is still written into the delta-scan
        // context below, so the context never keeps whatever info it held before.
        var deltaScanInfo = new DeltaScanInfo();
        IScanArguments scanArguments = _projectContext.ScanArguments;
        
        // Both flags must be true: for example, IsBrimeDor true with DeltaScanOnPrem false skips
        // the analyzer and returns the default info.
        if (_isCxOne && scanArguments.DeltaScanOnPrem)
        {
            // The analyzer call is wrapped so that its duration is recorded under
            // DeltaScanAnalyzerExecutionTime, and the analyzer's DeltaScanInfo comes back as the
            // result.
            deltaScanInfo = await _executionTimeCollector.CollectExecutionTimeAsync(() => _deltaScanAnalyzer.GetDeltaScanInfo(scanArguments, metadata, dependencyResolutionConfigurations, configurationFiles, configurationFilesMetadata), MetricNames.DeltaScanAnalyzerExecutionTime);
        }

        // The context is set back explicitly after the update, rather than relying on the fetched
        // object being the one the provider keeps.
        IDeltaScanContext deltaScanContext = _deltaScanContextProvider.GetDeltaScanContext();
        deltaScanContext.DeltaScanInfo = deltaScanInfo;
        _deltaScanContextProvider.SetDeltaScanContext(deltaScanContext);
        return deltaScanInfo;
    }

    protected override async Task<bool> DeltaScanStoreStep(Guid projectId, Guid scanId, string hash, int ttlInDays)
    {
        IScanArguments scanArguments = _projectContext.ScanArguments;
        // This is the inverse of the analyzer step's gate: if either flag is false, nothing is
        // posted and the step returns false.
        if (!_isCxOne || !scanArguments.DeltaScanOnPrem)
        {
            return false;
        }
        // The client receives projectId, hash and scanId in that order, which differs from this
        // method's parameter order, and the fourth argument is always true.
        return await _deltaScanResolverPublicClient.PostReferenceScanAsync(projectId, hash, scanId, true, ttlInDays);
    }
}
