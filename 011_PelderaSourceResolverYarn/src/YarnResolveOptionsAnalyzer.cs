using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Peldera.Infra;

namespace Peldera.SourceResolver.Yarn;

/// <summary>
/// Every package.json with a yarn.lock beside it is resolved from that lock file.
/// </summary>
public sealed class YarnResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreScanFiles _storeScanFiles;

    public YarnResolveOptionsAnalyzer(IFileSystem fileSystem, IExtendedLogger logger, IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider, IStoreScanFiles storeScanFiles)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeScanFiles = storeScanFiles;
    }

    public bool IsQuickAnalyzer => true;

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var telemetryProperties = new Dictionary<string, string> { { "PackageManager", "Yarn" } };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM",
            telemetryProperties);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var resolutionConfiguration = new DependencyResolutionConfiguration();
        var filesToStore = new List<string>();

        var manifests = relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(Constants.ManifestFileName));
        foreach (var manifestRelativePath in manifests)
        {
            try
            {
                var fullManifestPath = _fileSystem.Path.Combine(baseDirectory, manifestRelativePath);
                var lockFile = _fileSystem.Path.Combine(_fileSystem.Path.GetDirectoryName(fullManifestPath) ?? string.Empty, Constants.LockFileName);
                if (!_fileSystem.File.Exists(lockFile))
                {
                    continue;
                }

                resolutionConfiguration.FileResolveConfigurations.Add(manifestRelativePath, new YarnResolveOptions(fullManifestPath, lockFile));
                filesToStore.Add(manifestRelativePath);
                filesToStore.Add(_fileSystem.Path.GetRelativePath(baseDirectory, lockFile));
            }
            catch (Exception e)
            {
                _logger.Warning("Fail to add " + manifestRelativePath + " to resolution", e);
            }
        }

        await _storeScanFiles.Store(baseDirectory, _scanArguments, filesToStore);
        return resolutionConfiguration;
    }
}
