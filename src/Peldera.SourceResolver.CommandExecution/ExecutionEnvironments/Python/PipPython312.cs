/*
 * Pip environment for Python 3.12 of the Pip dependency type, requesting 280Mi memory and 1370m
 * CPU under a 3Gi limit, allowed in FedRAMP. Its shared instance passes allocateEnvironment false.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Python;

[ExcludeFromCodeCoverage]
public sealed class PipPython312 : ExecutionEnvironment
{
    internal PipPython312(bool allocateEnvironment = false)
        : base(
            nameof(PipPython312),
            DependencyType.Pip,
            "cx-pip-python312-cli:a1f8155",
            allocateEnvironment)
    {
    }

    protected override string MemoryRequest => "280Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "1370m";

    public override bool IsAllowedInFedRamp => true;
}
