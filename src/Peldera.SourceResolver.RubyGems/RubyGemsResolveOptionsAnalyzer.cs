/*
 * Builds RubyGems resolve options for a scan and stores the related files. Each Gemfile among the
 * input paths, matched case-insensitively, gets options holding its full path, its sibling
 * Gemfile.lock path if one exists, and the RubyGems execution environment. A .bundle/config file
 * next to the manifest is recorded as a configuration file. Manifests, found lock files and config
 * files, all relative to the base directory, are then stored together, and the whole run is timed
 * under the options-analyzer metric.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Peldera.Infra;

namespace Peldera.SourceResolver.RubyGems;

[SuppressMessage("Major Code Smell", "S4487:Unread \"private\" fields should be removed", Justification = "Used in during runtime")]
public sealed class RubyGemsResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreScanFiles _storeScanFiles;

    public RubyGemsResolveOptionsAnalyzer(IFileSystem fileSystem, IExtendedLogger logger, IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider, IStoreScanFiles storeScanFiles)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        // The scan arguments are fetched once here and reused for every Store call.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeScanFiles = storeScanFiles;
    }

    public bool IsQuickAnalyzer => false;
    
    [UsedImplicitly]
    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // Tags the timing with PackageManager=RubyGems.
        var telemetryProperties = new Dictionary<string, string> { { "PackageManager", "RubyGems" } };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            MetricNames.PackageManagerResolveOptionsAnalyzerTime,
            telemetryProperties);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var resolutionConfiguration = new DependencyResolutionConfiguration();
        var lockFilesRelativePaths = new List<string>();

        // A deferred query that is filtered again when it is enumerated a second time to build the
        // stored-file list.
        var manifestFilesRelativePaths = GetManifestsFilesRelativePaths(relativeFilePaths);

        foreach (var manifestFileRelativePath in manifestFilesRelativePaths)
        {
            try
            {
                var fullManifestPath = _fileSystem.Path.Combine(baseDirectory, manifestFileRelativePath);
                var lockFileFullPath = GetLockFileFullPath(fullManifestPath);
                
                // Only lock files that exist are stored, as paths relative to the base directory;
                // for example, base '/src' and '/src/app/Gemfile.lock' give 'app/Gemfile.lock'.
                if (!lockFileFullPath.IsNullOrEmpty())
                {
                    lockFilesRelativePaths.Add(_fileSystem.Path.GetRelativePath(baseDirectory, lockFileFullPath!));
                }
                // True only if the two path strings are equal; a missing lock file (null) makes it
                // false.
                var shouldNotBeResolved = fullManifestPath == lockFileFullPath;

                // With no lock file, the null passes through the null-forgiving operator and
                // LockFile stays null.
                var resolveOptions = new RubyGemsResolveOptions(fullManifestPath, lockFileFullPath!, shouldNotBeResolved)
                {
                    ExecutionEnvironment = ExecutionEnvironment.RubyGems
                };
                resolutionConfiguration.FileResolveConfigurations.Add(manifestFileRelativePath, resolveOptions);

                var configurationFileRelativePath = GetBundleConfigFileRelativePath(baseDirectory, fullManifestPath);
                if (!string.IsNullOrEmpty(configurationFileRelativePath))
                {
                    resolutionConfiguration.ConfigurationFiles.Add(configurationFileRelativePath);
                }
            }
            catch (Exception e)
            {
                _logger.Warning("Fail to add " + manifestFileRelativePath + " to resolution", e);
            }
        }

        // Manifests, lock files and config files are stored in that order, all relative to the
        // base directory.
        var filesToStore = manifestFilesRelativePaths.Concat(lockFilesRelativePaths).Concat(resolutionConfiguration.ConfigurationFiles);
        await _storeScanFiles.Store(baseDirectory, _scanArguments, filesToStore);
        return resolutionConfiguration;
    }

    private IEnumerable<string> GetManifestsFilesRelativePaths(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("Gemfile"));
    }

    /// <summary>
    /// Same lookup as the execution-environment analyzer: it returns the sibling Gemfile.lock path
    /// if that file exists, and null otherwise.
    /// </summary>
    private string? GetLockFileFullPath(string manifestFileFullPath)
    {
        var manifestFileDirectory = _fileSystem.Path.GetDirectoryName(manifestFileFullPath) ?? string.Empty;
        var lockFilePath = _fileSystem.Path.Combine(manifestFileDirectory, "Gemfile.lock");

        if (!_fileSystem.File.Exists(lockFilePath))
        {
            return null;
        }

        return lockFilePath;
    }

    // Bundler supports config inside the .bundle folder located next to the manifest file.
    // Returns empty string if no such config file exists.
    private string GetBundleConfigFileRelativePath(string baseDirectory, string manifestFileFullPath)
    {
        // Joined with the platform's separator, for example '.bundle/config' on Unix-like systems.
        var configFileRelativePath = _fileSystem.Path.Combine(".bundle", "config");
        var manifestFileDirectory = _fileSystem.Path.GetDirectoryName(manifestFileFullPath) ?? string.Empty;
        var configFilePath = _fileSystem.Path.Combine(manifestFileDirectory, configFileRelativePath);

        if (!_fileSystem.File.Exists(configFilePath))
        {
            return string.Empty;
        }

        // Made relative to the base directory, the same way the manifest and lock paths are
        // stored.
        return _fileSystem.Path.GetRelativePath(baseDirectory, configFilePath);
    }
}
