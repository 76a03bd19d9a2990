/*
 * Ivy environment of the Ivy dependency type, requesting 15Mi memory and 200m CPU under a 3Gi
 * limit, allowed in FedRAMP; it never allocates an environment.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Ivy;

[ExcludeFromCodeCoverage]
public sealed class Ivy : ExecutionEnvironment
{
    internal Ivy()
        : base(
            nameof(Ivy),
            DependencyType.Ivy,
            "cx-ivy-cli:g3817e1b")
    {
    }

    protected override string MemoryRequest => "15Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "200m";

    public override bool IsAllowedInFedRamp => true;
}
