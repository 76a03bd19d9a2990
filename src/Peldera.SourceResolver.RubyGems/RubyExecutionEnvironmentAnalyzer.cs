/*
 * Decides whether a scan needs the RubyGems execution environment by looking for files named
 * Gemfile, matched case-insensitively, among the given relative paths. Each such manifest is
 * resolved against the base directory and its sibling Gemfile.lock is looked up. The first
 * manifest that passes the path check logs the environment and yields a single-item RubyGems
 * result; otherwise the result is empty. All the work is synchronous and is returned as completed
 * tasks.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.Infra;

namespace Peldera.SourceResolver.RubyGems;

[ExcludeFromCodeCoverage]
internal sealed class RubyExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public RubyExecutionEnvironmentAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(
        IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var manifests = GetManifests(relativeFilePaths);

        foreach (var manifest in manifests)
        {
            var fullManifestPath = _fileSystem.Path.Combine(baseDirectory, manifest);
            var lockFilePath = GetLockFilePath(fullManifestPath);

            // A missing lock file gives null, which never equals the manifest path, so for example
            // base '/src' plus 'Gemfile' with no '/src/Gemfile.lock' still reports RubyGems.
            if (fullManifestPath != lockFilePath)
            {
                _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.RubyGems);
                return Task.FromResult(ExecutionEnvironment.RubyGems.ToSingleItemArray()
                    .AsEnumerable());
            }
        }

        return Enumerable.Empty<ExecutionEnvironment>()
            .ToTask();
    }

    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("Gemfile"));
    }

    private string? GetLockFilePath(string manifestFilePath)
    {
        // A path with no directory part falls back to an empty directory, so the lookup is
        // relative.
        var manifestFileDirectory = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty;
        var lockFilePath = _fileSystem.Path.Combine(manifestFileDirectory, "Gemfile.lock");

        if (!_fileSystem.File.Exists(lockFilePath))
        {
            return null;
        }

        return lockFilePath;
    }
}
