/*
 * Poetry environment for Python 3.12 of the PyPoetry dependency type, with the same 15Mi, 935m and
 * 3Gi resources as the other Poetry environments, FedRAMP allowed and never allocating.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Poetry;

[ExcludeFromCodeCoverage]
public sealed class PoetryPython312 : ExecutionEnvironment
{
    internal PoetryPython312()
        : base(
            nameof(PoetryPython312),
            DependencyType.PyPoetry,
            "cx-poetry-python312-cli:5007169")
    {
    }

    protected override string MemoryRequest => "15Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "935m";

    public override bool IsAllowedInFedRamp => true;
}
