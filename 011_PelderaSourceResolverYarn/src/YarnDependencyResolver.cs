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
/// Resolves a package.json from the yarn.lock beside it.
/// </summary>
public sealed class YarnDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IYarnDependenciesProvider _yarnDependenciesProvider;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public YarnDependencyResolver(IDependencyResolutionService dependencyResolutionService,
        IYarnDependenciesProvider yarnDependenciesProvider,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _yarnDependenciesProvider = yarnDependenciesProvider;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver", relativeFilePath, nameof(Yarn));
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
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
        if (!_fileSystem.File.Exists(_fileSystem.Path.Combine(workingDirectory, Constants.LockFileName)))
        {
            return FailResolution(DependencyResolverStatus.NonParsable, "yarn lock file not found", relativeFilePath);
        }

        try
        {
            await _yarnDependenciesProvider.ParseYarnLockFile(_dependencyResolutionService, workingDirectory, new HashSet<WorkspaceFile>());
            return _dependencyResolutionService.EndDependencyResolution().ToArray();
        }
        catch (Exception e)
        {
            var message = $"Failed to process file '{relativeFilePath}'";
            _logger.Warning(message, e);
            return FailResolution(DependencyResolverStatus.NonParsable, message, relativeFilePath);
        }
    }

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
