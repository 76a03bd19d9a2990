/*
 * Subclasses supply the package-manager name, the manifest file name and the lock file name.
 * GenerateResolveOptions times the whole pass under a per-package-manager metric. It keeps each
 * path whose file name equals the manifest name, ignoring case. For each manifest that
 * IsResolvable accepts, it adds subclass-built ResolveOptions keyed by the manifest's relative
 * path. After the loop, the accepted manifests and any lock files beside them go to
 * IStoreScanFiles in one call, even when the list is empty. A failure on one manifest is logged as
 * a warning, and the remaining manifests are still processed.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

/// <summary>
/// Every manifest with its lock file beside it is resolved from that lock file; both are stored with the scan's files.
/// </summary>
public abstract class LockFileResolveOptionsAnalyzer(IFileSystem fileSystem, IExtendedLogger logger,
    IExecutionTimeCollector executionTimeCollector, IScanArgumentsProvider scanArgumentsProvider, IStoreScanFiles storeScanFiles,
    string packageManager, string manifestFileName, string lockFileName) : IResolveOptionsAnalyzer
{
    /// <summary>
    /// The arguments are read once, in the constructor, so the scan arguments must already be set
    /// when the analyzer is created.
    /// </summary>
    private readonly IScanArguments _scanArguments = scanArgumentsProvider.GetScanArguments();

    public bool IsQuickAnalyzer => true;

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var telemetryProperties = new Dictionary<string, string> { { "PackageManager", packageManager } };
        return await executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            MetricNames.PackageManagerResolveOptionsAnalyzerTime,
            telemetryProperties);
    }

    protected abstract ResolveOptions CreateResolveOptions(string manifestFullPath, string lockFileFullPath);

    /// <summary>Whether the manifest is resolved: by default when its lock file is there.</summary>
    protected virtual bool IsResolvable(string baseDirectory, string manifestFullPath, string lockFileFullPath) => fileSystem.File.Exists(lockFileFullPath);

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var resolutionConfiguration = new DependencyResolutionConfiguration();
        var filesToStore = new List<string>();

        var manifests = relativeFilePaths.Where(filePath => fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(manifestFileName));
        foreach (var manifestRelativePath in manifests)
        {
            try
            {
                var fullManifestPath = fileSystem.Path.Combine(baseDirectory, manifestRelativePath);
                // The lock file is looked for beside the manifest. For example, base "/repo" with
                // "web/package.json" gives "/repo/web/" plus lockFileName. A null directory name
                // falls back to the bare lock file name.
                var lockFile = fileSystem.Path.Combine(fileSystem.Path.GetDirectoryName(fullManifestPath) ?? string.Empty, lockFileName);
                if (!IsResolvable(baseDirectory, fullManifestPath, lockFile))
                {
                    continue;
                }

                resolutionConfiguration.FileResolveConfigurations.Add(manifestRelativePath, CreateResolveOptions(fullManifestPath, lockFile));
                filesToStore.Add(manifestRelativePath);
                // This is checked again because an override of IsResolvable may accept a manifest
                // that has no lock file. Stored lock paths are made relative to baseDirectory.
                if (fileSystem.File.Exists(lockFile))
                {
                    filesToStore.Add(fileSystem.Path.GetRelativePath(baseDirectory, lockFile));
                }
            }
            catch (Exception e)
            {
                logger.Warning("Fail to add " + manifestRelativePath + " to resolution", e);
            }
        }

        await storeScanFiles.Store(baseDirectory, _scanArguments, filesToStore);
        return resolutionConfiguration;
    }
}
