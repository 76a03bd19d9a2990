using System.IO.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Yarn;

/// <summary>
/// The Yarn environment is needed when a package.json has a yarn.lock, or no other package manager's lock file, beside it.
/// </summary>
internal sealed class YarnExecutionEnvironmentAnalyzer(IFileSystem fileSystem) : IExecutionEnvironmentAnalyzer
{
    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var needsYarn = relativeFilePaths
            .Where(path => fileSystem.Path.GetFileName(path) == Constants.ManifestFileName)
            .Select(path => fileSystem.Path.GetDirectoryName(fileSystem.Path.Combine(baseDirectory, path))!)
            .Any(directory => !YarnResolveOptionsAnalyzer.IsLeftToOthers(fileSystem, baseDirectory, directory));
        return Task.FromResult<IEnumerable<ExecutionEnvironment>>(needsYarn ? [ExecutionEnvironment.Yarn] : []);
    }
}
