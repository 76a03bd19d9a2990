/*
 * Names a package-manager container from its environment, release and execution id;
 * implementations may ignore the last two.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Abstractions;

public interface IContainerNameFactory
{
    string GetContainerName(ExecutionEnvironment executionEnvironment, string releaseName, string internalExecutionId);
}
