using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

public interface IExecutionEnvironmentInfoCommandExecutor
{
    /// <summary>
    /// Get information about the execution environment.
    /// </summary>
    /// <param name="executionEnvironment">Current execution environment.</param>
    /// <returns>Execution Environment Info.</returns>
    Task<ExecutionEnvironmentInfo> GetExecutionEnvironmentInfo(ExecutionEnvironment executionEnvironment);
}
