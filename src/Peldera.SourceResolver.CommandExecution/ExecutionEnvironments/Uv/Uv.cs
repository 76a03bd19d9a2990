/*
 * Uv environment registered under the Pip dependency type, so it shares that Key with the pip
 * environments. It uses their 280Mi, 1370m and 3Gi resources and is allowed in FedRAMP.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Uv;

[ExcludeFromCodeCoverage]
public sealed class Uv : ExecutionEnvironment
{
    internal Uv(bool allocateEnvironment = false)
        : base(
            nameof(Uv),
            DependencyType.Pip,
            "cx-uv-cli:g3c41a28",
            allocateEnvironment)
    {
    }

    protected override string MemoryRequest => "280Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "1370m";

    public override bool IsAllowedInFedRamp => true;
}
