/*
 * Resolves the dependencies of one Maven manifest into DependencyResolutionResult values, which
 * are gathered in a shared IDependencyResolutionService that every step writes into. Resolve first
 * resets that service for the manifest. It then either goes straight to the native Maven API, or
 * runs the Maven tool through IMavenService and, after a failure it is allowed to catch, resets
 * again and falls back to the native API. Every flow is timed by IExecutionTimeCollector, may
 * record module info for SBOM scans, and ends by reading the results out of the service.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Maven.MavenApi;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Maven;

internal sealed class MavenDependencyResolver : IDependencyResolver
{
    private readonly IMavenService _mavenService;
    private readonly INativeMavenApiService _nativeMavenApiService;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IFileSystem _fileSystem;

    public MavenDependencyResolver(
        IMavenService mavenService,
        INativeMavenApiService nativeMavenApiService,
        IScanArgumentsProvider scanArgumentsProvider,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IDependencyResolutionService dependencyResolutionService,
        IFileSystem fileSystem)
    {
        _mavenService = mavenService;
        _nativeMavenApiService = nativeMavenApiService;
        // The scan arguments object is fetched once, here, and reused for every manifest this
        // instance resolves.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _dependencyResolutionService = dependencyResolutionService;
        _fileSystem = fileSystem;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath,
        ResolveOptions resolveOptions)
    {
        return Resolve(baseDirectory, relativeFilePath, resolveOptions);
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        // The check runs before the cast, and the cast throws for any other type, so options from
        // another package manager never get past this point.
        Ensure.That("Resolve options are not from Maven", resolveOptions is MavenResolveOptions);
        var options = (MavenResolveOptions)resolveOptions;

        var pathSettingsFile = options.ConfigFileFullPath;
        // Example: base "/src" with "app/pom.xml" gives "/src/app". A root manifest, "pom.xml",
        // has an empty directory name, so the working directory is "/src" itself.
        var workingDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? "");
        var sbomEnabled = _scanArguments.EnableSbomFirst;

        // Clears state left by a previous manifest before either flow writes to the shared
        // service.
        ResetDependencyResolution(relativeFilePath);

        // When private repositories are ignored and the user supplied no configuration files, the
        // Maven tool is never run. Only the native API is used, and it is timed as a non-fallback
        // flow.
        if (options.IgnorePrivateRepos && !_scanArguments.HasUserConfigurationFiles)
        {
            _logger.Info("Skipping standard logic for manifest: " + relativeFilePath);
            await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() =>
            {
                return RunMavenNativeApi(options, baseDirectory, relativeFilePath);
            }, MetricNames.DependencyResolverTime, relativeFilePath, Constants.PackageManager, isFallback: false);

            if (sbomEnabled)
            {
                SetMavenModules(options);
            }
            return _dependencyResolutionService.EndDependencyResolution(null, null, sbomEnabled).ToArray();
        }

        // A failure of the Maven tool is caught only when partial results are allowed and the
        // error is not InvalidFileException. Any other exception leaves Resolve, and no results
        // are returned.
        try
        {
            await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() =>
            {
                return _mavenService.TryResolveDependencies(_dependencyResolutionService, options, baseDirectory, workingDirectory, relativeFilePath, pathSettingsFile);
            }, MetricNames.DependencyResolverTime, relativeFilePath, Constants.PackageManager, isFallback: false);
        }
        catch (Exception exception) when (_scanArguments.ShouldResolvePartialResults && exception is not InvalidFileException)
        {
            _logger.Info("MavenDependencyResolver could not resolve in standard way, working with fallback logic", exception);
            // Discards whatever the failed attempt wrote, so the fallback starts from the same
            // clean state as the first try, but keeps why mvn failed.
            ResetDependencyResolution(relativeFilePath);
            _dependencyResolutionService.SetMessage($"Maven package manager failed - {exception.Message}");
            await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() =>
            {
                return RunMavenNativeApi(options, baseDirectory, relativeFilePath);
            }, MetricNames.DependencyResolverTime, relativeFilePath, Constants.PackageManager, isFallback: true);
        }
        // Module info is recorded only for SBOM scans, and only after resolution has run.
        if (sbomEnabled)
        {
            SetMavenModules(options);
        }
        return _dependencyResolutionService.EndDependencyResolution(null, null, sbomEnabled).ToArray();
    }

    private void SetMavenModules(MavenResolveOptions options)
    {
        // Nothing is recorded unless the module has a GAV; the parent and child module paths are
        // copied only along with it.
        if (options.Module?.Gav is null) { return; }
        var mavenModuleInfo = new MavenModuleInfo()
        {
            GroupId = options.Module.Gav.GroupId,
            ArtifactId = options.Module.Gav.ArtifactId,
            Version = options.Module.Gav.Version,
            Parent = options.Module.Parent,
            Modules = options.Module.Modules,
        };
        _dependencyResolutionService.SetMavenModuleInfo(mavenModuleInfo);
    }

    private void ResetDependencyResolution(string relativeFilePath)
    {
        // The reset comes first. After it the manifest, module type and an initial Succeed status
        // are set, so later steps only need to overwrite the status or add a message.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Standard);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Succeed);
    }

    /// <summary>
    /// Returns false when the native API throws MavenApiException. The error is logged and stored
    /// as the message while the status stays Succeed, so the manifest is not reported as failed.
    /// Any other exception propagates to the caller.
    /// </summary>
    private async Task<bool> RunMavenNativeApi(MavenResolveOptions options, string baseDirectory, string relativeFilePath)
    {
        try
        {
            await _nativeMavenApiService.TryResolvePartialResults(
                _dependencyResolutionService,
                baseDirectory,
                relativeFilePath,
                options.IgnorePrivateRepos,
                resolvingModuleType: ResolvingModuleType.Standard);
        }
        catch (MavenApiException e)
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Succeed);
            _dependencyResolutionService.SetMessage($"Maven package manager failed - {e.Message}");
            _logger.Warning(e.Message, e);
            return false;
        }
        return true;
    }
}
