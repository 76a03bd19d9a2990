using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.SandboxManagement;

/// <summary>
/// What a sandbox is created for: the scan's arguments (its execution id and timeout name and bound the Job) and
/// the environments whose package-manager containers it runs. The whole is handed to the sandbox container as
/// JSON in its SandboxParameters variable.
/// </summary>
public sealed class SandboxParameters
{
    public ScanArguments ScanArguments { get; set; }

    public IReadOnlyCollection<ExecutionEnvironment> ExecutionEnvironments { get; set; } = [];
}
