/*
 * SandboxCreator implements this. Each create call applies a Job manifest with kubectl and returns
 * the Job's name, or empty text when no package-managers sandbox is written. A failed events read
 * throws.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.SandboxManagement;

public interface ISandboxCreator
{
    Task<string> CreateSandbox(SandboxParameters sandboxParameters);
    Task<string> CreatePackageManagersSandbox(IEnumerable<ExecutionEnvironment> executionEnvironments);
    Task<string> GetSandboxEvents(string resourceName);
}
