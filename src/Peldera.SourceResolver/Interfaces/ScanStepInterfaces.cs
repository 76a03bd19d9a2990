/*
 * Declares the contracts for the steps ScanExecutor runs, in this order: fingerprints are added to
 * the analyzed files, and manifest configurations are generated from those files. A scan time is
 * then predicted for a log line, the configuration files are applied, dependencies are resolved
 * and the results are aggregated. The delta-scan contracts serve the delta-scan steps, which
 * ScanExecutor declares as abstract and leaves to its subclasses.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.DeltaScan;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;

namespace Peldera.SourceResolver.Interfaces.DependenciesResolution
{
    /// <summary>
    /// One manifest file and the options its resolver gets.
    /// </summary>
    public sealed record ManifestResolvingConfiguration(string ManifestFileRelativePath, ResolveOptions ResolveOptions);

    /// <summary>
    /// Returns the manifest configurations together with the configuration-file paths. ScanExecutor
    /// passes those paths to ApplyConfigurations and to the delta-scan analysis step.
    /// </summary>
    public interface IResolutionConfigurationGenerator
    {
        /// <summary>
        /// Asks each package manager's options analyzer about the files its patterns match.
        /// </summary>
        Task<(IReadOnlyCollection<ManifestResolvingConfiguration> Configurations, List<string> ConfigurationFiles)> GenerateConfigurations(
            string projectPath, IReadOnlyCollection<FileMetadata> metadata, bool useQuickAnalysis);
    }

    /// <summary>
    /// ScanExecutor reads the configuration-file metadata right after this call and before the
    /// delta-scan analysis step.
    /// </summary>
    public interface IDependencyResolutionConfigurationManager
    {
        /// <summary>
        /// Applies the package managers' configuration files before the resolvers run.
        /// </summary>
        Task ApplyConfigurations(string projectPath, IReadOnlyCollection<ExecutionEnvironment> executionEnvironments,
            IReadOnlyCollection<string> configurationFiles);
    }

    public interface IDependencyResolvingService
    {
        /// <summary>
        /// ScanExecutor then replaces each result's Dependencies with a copy filtered by the scan's
        /// ignore flags, so each result's Dependencies must be settable.
        /// </summary>
        Task<IReadOnlyCollection<DependencyResolutionResult>> ResolveDependencies(string projectPath,
            IReadOnlyCollection<ManifestResolvingConfiguration> configurations);
    }

    public interface IResolutionResultsAggregator
    {
        /// <summary>
        /// Receives the analyzed files, with their fingerprints added, and the resolution results
        /// after the ignore-flag filtering.
        /// </summary>
        SourceResolverResult Aggregate(ScanMetadata scanMetadata, IReadOnlyCollection<FileMetadata> analyzedFiles,
            IReadOnlyCollection<DependencyResolutionResult> dependencyResolutionResults);
    }
}

namespace Peldera.SourceResolver.Interfaces.FingerprintsParser
{
    public interface IFingerprintsFileParser
    {
        /// <summary>
        /// Adds the SHA-1 of each analyzed file whose extension is fingerprinted.
        /// </summary>
        void AddFingerprints(string projectPath, IReadOnlyCollection<FileMetadata> metadata);
    }
}

namespace Peldera.SourceResolver.Interfaces.PredictScanTime
{
    public interface IPredictScanTimeService
    {
        /// <summary>
        /// In ScanExecutor its result is used only in an info log line.
        /// </summary>
        TimeSpan PredictScanTime(IReadOnlyCollection<FileMetadata> metadata, IReadOnlyCollection<ManifestResolvingConfiguration> configurations);
    }
}

namespace Peldera.SourceResolver.Interfaces.DeltaScan
{
    public interface IDeltaScanAnalyzer
    {
        Task<DeltaScanInfo> GetDeltaScanInfo(IScanArguments scanArguments, IReadOnlyCollection<FileMetadata> metadata,
            IReadOnlyCollection<ManifestResolvingConfiguration> dependencyResolutionConfigurations, List<string> configurationFiles,
            IReadOnlyCollection<FileMetadata> configurationFilesMetadata);
    }

    public interface IDeltaScanResolverPublicClient
    {
        /// <summary>
        /// ScanExecutor's abstract store step receives a seven-day TTL. Whether this client is
        /// called is up to the subclasses.
        /// </summary>
        Task<bool> PostReferenceScanAsync(Guid projectId, string hash, Guid scanId, bool isReferenceScan, int ttlInDays);
    }
}
