/*
 * ResolveDependencies times the whole run per manifest. Resolve then resets the shared resolution
 * service and presets a Success status. It reads the lock file, deserializes it with YamlDotNet
 * and turns lockfileVersion into a number. The first strategy that accepts that number fills the
 * service, and EndDependencyResolution builds the result. Each failure goes through
 * FailResolution, which resets the service again, so no partial tree is reported beside a
 * NonParsable status and its message.
 */
using System.Globalization;
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Pnpm.Models;
using Peldera.SourceResolver.Pnpm.Parsers;
using YamlDotNet.Serialization;

namespace Peldera.SourceResolver.Pnpm;

/// <summary>
/// Resolves a package.json from the pnpm-lock.yaml beside it, with the parsing strategy that reads its lock file version.
/// </summary>
public sealed class PnpmDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IEnumerable<IParsingStrategy> _parsingStrategies;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    /// <summary>
    /// Taken once at construction; the scan-wide combined token cancels the lock file read.
    /// </summary>
    private readonly CancellationTokenContext _cancellationToken;

    public PnpmDependencyResolver(IDependencyResolutionService dependencyResolutionService,
        IEnumerable<IParsingStrategy> parsingStrategies,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem,
        IExtendedLogger logger,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _parsingStrategies = parsingStrategies;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
        _logger = logger;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        // The time is recorded under MetricNames.DependencyResolverTime for this manifest path,
        // with "Pnpm" as the flow name.
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            MetricNames.DependencyResolverTime, relativeFilePath, nameof(Pnpm));
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        // Options of any other type give an empty result, not a failed one.
        if (resolveOptions is not PnpmResolveOptions)
        {
            _logger.Debug("This project should not be resolved by pnpm");
            return Enumerable.Empty<DependencyResolutionResult>();
        }

        // The service is stateful and may still hold an earlier manifest, so it is reset before
        // anything is set. Success stands unless a failure path replaces it.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Success);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.DependencyResolver);
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);

        var fullManifestPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        // GetDirectoryName can return null; the empty string then leaves the lock file name alone
        // as a relative path.
        var lockFilePath = _fileSystem.Path.Combine(_fileSystem.Path.GetDirectoryName(fullManifestPath) ?? string.Empty, Constants.LockFileName);
        if (!_fileSystem.File.Exists(lockFilePath))
        {
            return FailResolution(DependencyResolverStatus.NonParsable, "pnpm lock file not found", relativeFilePath);
        }

        try
        {
            var content = await _fileSystem.ReadFileAsync(lockFilePath, _logger, _cancellationToken.ScanCombinedCancellationToken);
            // Keys that the PnpmLockFile model lacks are skipped instead of failing the parse.
            var lockFile = new DeserializerBuilder()
                .WithTypeConverter(new ImporterInfoConverter())
                .IgnoreUnmatchedProperties()
                .Build()
                .Deserialize<PnpmLockFile>(content);
            // The invariant culture makes "6.0" parse with its dot on any machine locale. A
            // missing or non-numeric value throws and is caught below.
            var lockFileVersion = float.Parse(lockFile.LockfileVersion, CultureInfo.InvariantCulture);

            // Strategies are tried in the order they were injected, and the first whose
            // ShouldParse accepts the version is used.
            var parsingStrategy = _parsingStrategies.FirstOrDefault(strategy => strategy.ShouldParse(lockFileVersion));
            if (parsingStrategy is null)
            {
                return FailResolution(DependencyResolverStatus.NonParsable, $"pnpm lock file version {lockFile.LockfileVersion} is not supported", relativeFilePath);
            }

            parsingStrategy.Parse(_dependencyResolutionService, lockFile, lockFileVersion);
            return _dependencyResolutionService.EndDependencyResolution().ToArray();
        }
        catch (Exception e)
        {
            var message = $"Failed to process file '{lockFilePath}'";
            _logger.Warning(message, e);
            return FailResolution(DependencyResolverStatus.NonParsable, message, relativeFilePath);
        }
    }

    /// <summary>
    /// The reset drops whatever a strategy had added before it threw, and the message, status and
    /// file are set again on the clean state.
    /// </summary>
    private IEnumerable<DependencyResolutionResult> FailResolution(DependencyResolverStatus status, string message, string relativeFilePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetMessage(message);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.DependencyResolver);
        _dependencyResolutionService.SetDependencyResolverStatus(status);
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }
}
