/*
 * Lerna environment of the Npm dependency type, requesting 420Mi memory and 600m CPU under a 3Gi
 * limit, allowed in FedRAMP. It shares Key and Value with Npm6 and Npm7, differing only by Env.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Npm;

[ExcludeFromCodeCoverage]
public sealed class Lerna : ExecutionEnvironment
{
    internal Lerna(bool allocateEnvironment = false)
        : base(
            nameof(Lerna),
            DependencyType.Npm,
            "cx-npm-cli:b9febf0",
            allocateEnvironment)
    {
    }

    protected override string MemoryRequest => "420Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "600m";

    public override bool IsAllowedInFedRamp => true;
}
