/*
 * Builds a Maven resolve configuration for a scan. It filters the candidate paths down to manifest
 * files and, when SBOM-first is on, builds a module hierarchy from them. It decides once whether
 * private repositories should be ignored, then creates options for each manifest with the settings
 * file that applies to it. At the end it stores the manifests together with any module-level
 * settings files it found. GenerateResolveOptions is the entry point; it only times the work under
 * a package-manager metric. Scan arguments are read once in the constructor and used by every
 * later step.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Maven.Models;
using Peldera.SourceResolver.Maven.PrivateRepositoryChecker;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Legacy;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Maven;

internal sealed class MavenResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IConfigurationFileProvider _configurationFileProvider;
    private readonly IPrivateRepositoryChecker _privateRepositoryChecker;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreScanFiles _storeScanFiles;
    private readonly IFileSystem _fileSystem;

    public MavenResolveOptionsAnalyzer(
        IConfigurationFileProvider configurationFileProvider,
        IPrivateRepositoryChecker privateRepositoryChecker,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreScanFiles storeScanFiles,
        IFileSystem fileSystem)
    {
        _configurationFileProvider = configurationFileProvider;
        _privateRepositoryChecker = privateRepositoryChecker;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        // The arguments are captured once, so changes made to the provider after construction are
        // not seen by this instance.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeScanFiles = storeScanFiles;
        _fileSystem = fileSystem;
    }

    public bool IsQuickAnalyzer => false;

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dimensions = new Dictionary<string, string> { { "PackageManager", Constants.PackageManager } };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(async () =>
        {
            return await GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory);
        }, MetricNames.PackageManagerResolveOptionsAnalyzerTime, dimensions);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();

        // Retrieve the global configuration file path (settings.xml)
        var userConfigurationFileFullPath = _configurationFileProvider
            .GetConfigurationFilePath(baseDirectory, Constants.ConfigurationFileName, ResolvingModuleType.GlobalConfig);

        // This sequence is used again by the hierarchy builder, the private-repository check, the
        // loop and the storage call, so each of those steps works on the same ordered manifest
        // list.
        var scanFilesRelativePaths = GetManifestsFilesRelativePaths(relativeFilePaths);

        // Build a module hierarchy from the POM files.
        var mavenModules = new List<MavenModule>();
        if (_scanArguments.EnableSbomFirst)
        {
            var mavenModuleHierarchyBuilder = new MavenModuleHierarchyBuilder(_fileSystem);
            mavenModules = await mavenModuleHierarchyBuilder.ConstructModulesHierarchy(baseDirectory, scanFilesRelativePaths);
        }

        // The && short-circuits, so the private-repository check runs only when partial results
        // are allowed. Otherwise the flag is false. The single flag is shared by every manifest,
        // so one manifest with private repositories marks all options to ignore them.
        var ignorePrivateRepos = _scanArguments.ShouldResolvePartialResults &&
                                 await HasPrivateRepos(baseDirectory, scanFilesRelativePaths);

        foreach (var manifestFileRelativePath in scanFilesRelativePaths)
        {
            try
            {
                // Retrieve the module's configuration file path
                // For multi module scan maven process the configuration files of all the modules
                var configurationFileRelativePath = GetConfigurationFileRelativePath(baseDirectory, manifestFileRelativePath);
                // An empty result means the manifest's directory has no settings file of its own.
                if (!string.IsNullOrEmpty(configurationFileRelativePath))
                {
                    dependencyResolutionConfiguration.ConfigurationFiles.Add(configurationFileRelativePath);
                }

                // A module's own settings.xml is passed to mvn for it; the others get the project's.
                var configurationFileFullPath = string.IsNullOrEmpty(configurationFileRelativePath)
                    ? userConfigurationFileFullPath
                    : _fileSystem.Path.Combine(baseDirectory, configurationFileRelativePath);

                if (_scanArguments.EnableSbomFirst)
                {
                    // Module POM paths are compared in forward-slash form. For example, a manifest
                    // at "svc\api\<manifest>" is looked up as "svc/api/<manifest>". When nothing
                    // matches, the options get a null module.
                    var module = mavenModules.FirstOrDefault(module => module.PomPath == NormalizeRelativePath(manifestFileRelativePath));
                    dependencyResolutionConfiguration.FileResolveConfigurations.Add(manifestFileRelativePath,
                    new MavenResolveOptions(ignorePrivateRepos, configurationFileFullPath, module));
                }
                else
                {
                    dependencyResolutionConfiguration.FileResolveConfigurations.Add(manifestFileRelativePath,
                        new MavenResolveOptions(ignorePrivateRepos, configurationFileFullPath));
                }
            }
            catch (Exception ex)
            {
                // A failure for one manifest is logged and that manifest is left out of the
                // configuration, while the remaining manifests are still processed.
                _logger.Warning($"Fail to add {manifestFileRelativePath} to resolution", ex);
            }
        }

        // Only settings files found beside manifests are stored with the manifests; the
        // project-level path from the configuration provider is not added here.
        scanFilesRelativePaths = scanFilesRelativePaths.Concat(dependencyResolutionConfiguration.ConfigurationFiles);
        await _storeScanFiles.Store(baseDirectory, _scanArguments, scanFilesRelativePaths);

        return dependencyResolutionConfiguration;
    }

    /// <summary>
    /// Returns true as soon as any manifest reports private repositories, and false if none do.
    /// </summary>
    private async Task<bool> HasPrivateRepos(string baseDirectory, IEnumerable<string> manifestFiles)
    {
        var ignorePrivateRepos = false;
        try
        {
            foreach (var manifestFilePath in manifestFiles)
            {
                _logger.Info($"Searching for private repositories in: {manifestFilePath}");
                if (await _privateRepositoryChecker.HasPrivateRepositories(baseDirectory, manifestFilePath))
                {
                    ignorePrivateRepos = true;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Warning("Unexpected error validating if the manifest files have private repositories.", ex);
            // Any error during the check counts as having private repositories, so resolution goes
            // ahead ignoring them instead of failing.
            ignorePrivateRepos = true;
        }

        return ignorePrivateRepos;
    }

    /// <summary>
    /// Only the file name is compared, ignoring case, so manifests in any subdirectory are kept,
    /// and files elsewhere with other names are dropped.
    /// </summary>
    private static IEnumerable<string> GetManifestsFilesRelativePaths(IEnumerable<string> relativeFilePaths) =>
        relativeFilePaths
            .Where(filePath => Path.GetFileName(filePath).EqualsIgnoreCase(Constants.ManifestFileName))
            .OrderByPathHierarchy();

    /// <summary>
    /// Looks for the settings file in the manifest's own directory. For example, base "/repo" with
    /// manifest "svc/&lt;manifest&gt;" checks "/repo/svc/&lt;settings&gt;" and returns
    /// "svc/&lt;settings&gt;"; it returns an empty string when the file is absent.
    /// </summary>
    private string GetConfigurationFileRelativePath(string baseDirectory, string manifestFileRelativePath)
    {
        var fullPomFilePath = _fileSystem.Path.Combine(baseDirectory, manifestFileRelativePath);

        var fullPomParentDirectoryPath = _fileSystem.Path.GetDirectoryName(fullPomFilePath);
        // GetDirectoryName returns null when the combined path is a root, which leaves no
        // directory to search.
        if (fullPomParentDirectoryPath == null)
        {
            // We cannot determine the full path of the manifest file's parent directory.
            return string.Empty;
        }

        var fullPomConfigurationFilePath = _fileSystem.Path.Combine(fullPomParentDirectoryPath, Constants.ConfigurationFileName);

        return !_fileSystem.File.Exists(fullPomConfigurationFilePath)
            ? string.Empty
            : _fileSystem.Path.GetRelativePath(baseDirectory, fullPomConfigurationFilePath);
    }

    [return: NotNullIfNotNull(nameof(relativePath))]
    private static string? NormalizeRelativePath(string? relativePath) => relativePath?.Replace('\\', Path.AltDirectorySeparatorChar);
}
