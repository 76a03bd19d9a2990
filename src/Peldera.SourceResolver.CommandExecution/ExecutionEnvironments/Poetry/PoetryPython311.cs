/*
 * Poetry environment for Python 3.11 of the PyPoetry dependency type, requesting 15Mi memory and
 * 935m CPU under a 3Gi limit, allowed in FedRAMP, and never allocating an environment.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Poetry;

[ExcludeFromCodeCoverage]
public sealed class PoetryPython311 : ExecutionEnvironment
{
    internal PoetryPython311()
        : base(
            nameof(PoetryPython311),
            DependencyType.PyPoetry,
            "cx-poetry-python311-cli:5007169")
    {
    }

    protected override string MemoryRequest => "15Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "935m";

    public override bool IsAllowedInFedRamp => true;
}
