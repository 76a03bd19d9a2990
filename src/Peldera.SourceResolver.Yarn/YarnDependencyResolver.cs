/*
 * Resolves in this order. It checks the options, resets the service, and decides whether a lock
 * must be made, which needs yarn installed. It then collects the workspaces, installs if needed,
 * parses the lock into the service, adds the main file's failed packages and ends the main
 * resolution. After that comes one workspace call per workspace, each of which resets and ends the
 * service again, so the main results are taken first. Any exception becomes a NonParsable result,
 * and a lock made here is deleted whatever happens.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Yarn.DependencyProvider;
using Peldera.SourceResolver.Yarn.Services;

namespace Peldera.SourceResolver.Yarn;

/// <summary>
/// Resolves a package.json from the yarn.lock beside it, with one result more for each of its workspaces. With no
/// yarn.lock there, yarn installs the package.json (with the scan's proxies) to make one, which is read and removed
/// with what the install left; the package.json files are put back as they were.
/// </summary>
public sealed class YarnDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IYarnDependenciesProvider _yarnDependenciesProvider;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IWorkspacesCollector _workspacesCollector;
    private readonly IWorkspaceManager _workspaceManager;
    private readonly IYarnCommandExecutor _yarnCommandExecutor;
    private readonly IYarnFallbackService _yarnFallbackService;
    private readonly IYarnConfig _yarnConfig;

    public YarnDependencyResolver(IDependencyResolutionService dependencyResolutionService,
        IYarnDependenciesProvider yarnDependenciesProvider,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IWorkspacesCollector workspacesCollector,
        IWorkspaceManager workspaceManager,
        IYarnCommandExecutor yarnCommandExecutor,
        IYarnFallbackService yarnFallbackService,
        IYarnConfig yarnConfig)
    {
        _workspacesCollector = workspacesCollector;
        _workspaceManager = workspaceManager;
        _yarnCommandExecutor = yarnCommandExecutor;
        _yarnFallbackService = yarnFallbackService;
        _yarnConfig = yarnConfig;
        _dependencyResolutionService = dependencyResolutionService;
        _yarnDependenciesProvider = yarnDependenciesProvider;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            MetricNames.DependencyResolverTime, relativeFilePath, nameof(Yarn));
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        // Options of another type yield no results rather than a failure.
        if (resolveOptions is not YarnResolveOptions)
        {
            _logger.Debug("This project should not be resolved by Yarn");
            return Enumerable.Empty<DependencyResolutionResult>();
        }

        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Success);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.DependencyResolver);
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);

        var fullManifestPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        var workingDirectory = _fileSystem.Path.GetDirectoryName(fullManifestPath) ?? string.Empty;
        var lockFile = _fileSystem.Path.Combine(workingDirectory, Constants.LockFileName);
        // An existing yarn.lock is read as it is. Only a missing lock needs yarn, so yarn's
        // presence is checked only then.
        var makeLockFile = !_fileSystem.File.Exists(lockFile);
        if (makeLockFile && !await _yarnCommandExecutor.IsInstalled())
        {
            return FailResolution(DependencyResolverStatus.ExternalCLINotPresent, "Yarn not available.", relativeFilePath);
        }

        try
        {
            var originalContent = await _fileSystem.File.ReadAllTextAsync(fullManifestPath);
            // Workspaces are collected whether or not a lock is made, so existing locks give
            // workspace results too.
            var workspacesFiles = _workspacesCollector.CollectWorkspacesFiles(baseDirectory, workingDirectory, originalContent);
            var missingPackages = makeLockFile
                ? await MakeLockFile(workingDirectory, fullManifestPath, originalContent, workspacesFiles)
                : new Dictionary<string, IEnumerable<MissingPackage>>();
            // Only the main file's failed packages go on the main result. Each workspace gets its
            // own below.
            var missing = (missingPackages.TryGetValue(fullManifestPath, out var mainMissing) ? mainMissing : []).ToList();

            // Parsing fills the service with the main tree, and the returned lock is reused for
            // every workspace.
            var yarnLock = await _yarnDependenciesProvider.ParseYarnLockFile(_dependencyResolutionService, workingDirectory, workspacesFiles);
            _dependencyResolutionService.AddPotentialPrivatePackage(missing.Where(package => !package.IsDevelopment),
                missing.Where(package => package.IsDevelopment));
            // The main results are copied into a list before the workspace calls reset the
            // service.
            var results = _dependencyResolutionService.EndDependencyResolution().ToList();
            foreach (var workspaceFile in workspacesFiles)
            {
                results.Add(_workspaceManager.GetWorkspaceDependencies(_dependencyResolutionService, yarnLock,
                    _fileSystem.Path.GetRelativePath(baseDirectory, workspaceFile.FilePath), workspaceFile.OriginalContent,
                    missingPackages.TryGetValue(workspaceFile.FilePath, out var workspaceMissing) ? workspaceMissing : null));
            }

            return results;
        }
        catch (Exception e)
        {
            var message = $"Failed to process file '{relativeFilePath}'";
            _logger.Warning(message, e);
            return FailResolution(DependencyResolverStatus.NonParsable, message, relativeFilePath);
        }
        finally
        {
            // Only a lock made by this run is deleted, so a lock that was already there stays.
            if (makeLockFile && _fileSystem.File.Exists(lockFile))
            {
                _fileSystem.File.Delete(lockFile);
            }
        }
    }

    private async Task<IDictionary<string, IEnumerable<MissingPackage>>> MakeLockFile(string workingDirectory, string fullManifestPath,
        string originalContent, IReadOnlySet<WorkspaceFile> workspacesFiles)
    {
        // Both config files in the working directory are passed. Any that did not exist are
        // created with the proxies and deleted again on cleanup.
        var configFiles = new[] { Constants.ConfigurationFileName, Constants.ConfigurationFileNameYml }
            .Select(file => _fileSystem.Path.Combine(workingDirectory, file)).ToList();
        // The list is taken before the install and holds only node_modules folders that did not
        // exist yet, so folders already there are never deleted below.
        var newModulesFolders = workspacesFiles.Select(file => _fileSystem.Path.GetDirectoryName(file.FilePath)!).Append(workingDirectory)
            .Select(folder => _fileSystem.Path.Combine(folder, "node_modules")).Where(folder => !_fileSystem.Directory.Exists(folder)).ToList();
        // Proxies written here are undone in the finally block.
        await _yarnConfig.BuildProxies(configFiles);
        try
        {
            return await _yarnFallbackService.ApplyFallbackSystem(workingDirectory, fullManifestPath, workspacesFiles);
        }
        finally
        {
            await _yarnConfig.CleanYarnConfig(configFiles);
            // The install may rewrite package.json files when it drops packages. They are restored
            // here whether the install succeeded or threw.
            await _fileSystem.File.WriteAllTextAsync(fullManifestPath, originalContent);
            foreach (var workspaceFile in workspacesFiles)
            {
                await _fileSystem.File.WriteAllTextAsync(workspaceFile.FilePath, workspaceFile.OriginalContent);
            }

            foreach (var folder in newModulesFolders.Where(_fileSystem.Directory.Exists))
            {
                _fileSystem.Directory.Delete(folder, recursive: true);
            }
        }
    }

    /// <summary>
    /// The reset keeps any partial tree from the failed run out of the failure result.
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
