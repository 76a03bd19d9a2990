/*
 * Contract that works out execution environments from relative file paths under a base directory.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

public interface IExecutionEnvironmentAnalyzer
{
    Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory);
}
