/*
 * SandboxCreator calls this right after kubectl apply succeeds and before it returns the resource
 * name.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.SandboxManagement;

public interface ISandboxWaiter
{
    Task WaitForReadyState(IEnumerable<ExecutionEnvironment> executionEnvironments, string resourceName);
}
