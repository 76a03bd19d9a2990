/*
 * Pip environment for Python 2.7, requesting 280Mi memory and 1370m CPU under 3Gi. It has no
 * FedRAMP override, so it reports false, and it never allocates.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Python;

[ExcludeFromCodeCoverage]
public sealed class PipPython27 : ExecutionEnvironment
{
    internal PipPython27()
        : base(
            nameof(PipPython27),
            DependencyType.Pip,
            "cx-pip-python27-cli:a1f8155")
    {
    }

    protected override string MemoryRequest => "280Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "1370m";
}
