/*
 * Poetry environment for Python 3.14 of the PyPoetry dependency type, sharing the other Poetry
 * environments' 15Mi, 935m and 3Gi resources, allowed in FedRAMP and never allocating an
 * environment.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Poetry;

[ExcludeFromCodeCoverage]
public sealed class PoetryPython314 : ExecutionEnvironment
{
    internal PoetryPython314()
        : base(
            nameof(PoetryPython314),
            DependencyType.PyPoetry,
            "cx-poetry-python314-cli:5007169")
    {
    }

    protected override string MemoryRequest => "15Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "935m";

    public override bool IsAllowedInFedRamp => true;
}
