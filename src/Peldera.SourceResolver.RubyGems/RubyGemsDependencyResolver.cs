/*
 * Resolves RubyGems dependencies for one Gemfile into the shared resolution service and times the
 * run for each manifest. A Gemfile.lock next to the manifest is processed directly. Otherwise gem
 * and Bundler must be present, Bundler writes a lock file under a random name in the manifest's
 * folder, and that file is processed and then deleted. Failures in reading, generating or
 * processing end as status-bearing results rather than exceptions.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.RubyGems.CommandExecution;
using Peldera.SourceResolver.RubyGems.LockFileProcessor;

namespace Peldera.SourceResolver.RubyGems;

[SuppressMessage("Major Code Smell", "S4487:Unread \"private\" fields should be removed", Justification = "Used in during runtime")]
public sealed class RubyGemsDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IRubyGemsCommandExecutorService _commandExecutorService;
    private readonly IRubyGemsLockFileProcessor _lockFileProcessor;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    /// <summary>
    /// Case-sensitive match anywhere in the lock command's error text, used to tell an
    /// authentication failure at a gem source apart from other failures.
    /// </summary>
    private static readonly Regex PrivateArtifactoryRegexError =
        new("Authentication is required for", RegexOptions.Compiled);

    public RubyGemsDependencyResolver(IDependencyResolutionService dependencyResolutionService,
        IRubyGemsCommandExecutorService commandExecutorService,
        IExecutionTimeCollector executionTimeCollector,
        IRubyGemsLockFileProcessor lockFileProcessor,
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _executionTimeCollector = executionTimeCollector;
        _commandExecutorService = commandExecutorService;
        _lockFileProcessor = lockFileProcessor;
        _fileSystem = fileSystem;
        _logger = logger;
    }
    
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        // The timer wraps the whole Resolve call and is keyed by the resolver metric, the
        // manifest's relative path and the name RubyGems.
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            MetricNames.DependencyResolverTime, relativeFilePath, nameof(RubyGems));
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        // Options of any other type leave the resolution service untouched and give an empty
        // result.
        if (resolveOptions is not RubyGemsResolveOptions)
        {
            _logger.Debug("This project should not be resolved by RubyGems");
            return Enumerable.Empty<DependencyResolutionResult>();
        }

        // The shared service is cleared and preset to Success before any work, so a successful run
        // reports Success, and each failure path overwrites these settings through FailResolution.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Success);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.DependencyResolver);
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);

        var fullManifestPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        // The manifest's folder is both where Gemfile.lock is looked for and Bundler's working
        // directory; the null-forgiving operator assumes the combined path has a directory part.
        var workingDirectory = _fileSystem.Path.GetDirectoryName(fullManifestPath)!;

        var lockFile = _fileSystem.Path.Combine(workingDirectory, "Gemfile.lock");

        // No lock file exists
        if (!_fileSystem.File.Exists(lockFile))
        {
            return await ResolveWithoutLockFile(workingDirectory, relativeFilePath, fullManifestPath);
        }
        
        try
        {
            await _lockFileProcessor.ProcessLockFile(_dependencyResolutionService, lockFile, false);
            return _dependencyResolutionService.EndDependencyResolution().ToArray();
        }
        catch (Exception e)
        {
            var message = $"Failed to process file '{lockFile}'";
            _logger.Warning(message, e);
            return FailResolution(DependencyResolverStatus.NonParsable, message, relativeFilePath);
        }
    }

    private async Task<IEnumerable<DependencyResolutionResult>> ResolveWithoutLockFile(string workingDirectory, string relativeFilePath, string fullManifestPath)
    {
        try
        {
            // Validate external CLI dependencies
            if(!await _commandExecutorService.IsGemAvailable())
            {
                return FailResolution(DependencyResolverStatus.ExternalCLINotPresent, "RubyGems not available.",
                    relativeFilePath);
            }
            // Checked only after gem is found, so a machine that lacks both reports the RubyGems
            // message.
            if(!await _commandExecutorService.IsBundlerAvailable())
            {
                return FailResolution(DependencyResolverStatus.ExternalCLINotPresent, "Gem Bundler not available.",
                    relativeFilePath);
            }

            // Validate the Manifest file can be access
            if (!_fileSystem.File.Exists(fullManifestPath))
            {
                _logger.Warning("Failed to process file '" + relativeFilePath + "'");
                return FailResolution(DependencyResolverStatus.NonParsable, "Could not access manifest file",
                    relativeFilePath);
            }

            // A random file name with no directory part, given to the lock command as its output
            // name and later joined with the manifest's folder.
            var manifestLockFile = _fileSystem.Path.GetRandomFileName();

            var bundlerLockResult = await _commandExecutorService.RunLockCreationCommand(workingDirectory, relativeFilePath, manifestLockFile);
            if (!bundlerLockResult.Success)
            {
                return FailBundlerLockCommand(bundlerLockResult, relativeFilePath);
            }

            // The manifest's folder is the same one passed to the command as its working
            // directory, and it is where the generated file is expected.
            var manifestLockFilePath = _fileSystem.Path.Combine(Path.GetDirectoryName(fullManifestPath) ?? string.Empty, manifestLockFile);
            try
            {
                await _lockFileProcessor.ProcessLockFile(_dependencyResolutionService, manifestLockFilePath, false);
            }
            finally
            {
                // Runs even when processing throws, and the existence check skips deletion when no
                // file was written.
                if(_fileSystem.File.Exists(manifestLockFilePath))
                {
                    _fileSystem.DeleteFile(manifestLockFilePath, _logger);
                }
            }
        }
        catch (Exception e)
        {
            var message = $"Failed to process file '{relativeFilePath}'";
            _logger.Warning(message, e);
            return FailResolution(DependencyResolverStatus.NonParsable, message, relativeFilePath);
        }
        
        // Reached only when every step succeeded, so the Success status set in Resolve still
        // holds.
        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    private IEnumerable<DependencyResolutionResult> FailResolution(DependencyResolverStatus status, string message, string relativeFilePath)
    {
        // Resetting first drops anything partly recorded, such as dependencies added before a lock
        // file failed, so the result carries only the status, message, module type and file.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetMessage(message);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.DependencyResolver);
        _dependencyResolutionService.SetDependencyResolverStatus(status);
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    private IEnumerable<DependencyResolutionResult> FailBundlerLockCommand(CommandResult result, string relativeFilePath)
    {
        _logger.Warning("Failed generating the lock file for the manifest " + relativeFilePath, null, result.Output);

        // A null Error counts as empty and never matches, which ends as NonParsable; an error
        // containing 'Authentication is required for' yields PrivateArtifactoryDetected.
        if (PrivateArtifactoryRegexError.IsMatch(result.Error ?? string.Empty))
        {
            return FailResolution(DependencyResolverStatus.PrivateArtifactoryDetected,
                "Failed to generate the Bundler lock file - private gem source requires authentication",
                relativeFilePath);
        }

        return FailResolution(DependencyResolverStatus.NonParsable, "Failed to generate the Bundler lock file",
            relativeFilePath);
    }
}
