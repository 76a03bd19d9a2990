/*
 * Maven environment of the Maven dependency type, requesting 165Mi memory and 650m CPU under a 3Gi
 * limit, allowed in FedRAMP. Its shared instance passes allocateEnvironment true.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Maven;

[ExcludeFromCodeCoverage]
public sealed class Maven : ExecutionEnvironment
{
    internal Maven(bool allocateEnvironment = false)
        : base(
            nameof(Maven),
            DependencyType.Maven,
            "cx-maven-cli:e2c8127",
            allocateEnvironment)
    {
    }

    protected override string MemoryRequest => "165Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "650m";

    public override bool IsAllowedInFedRamp => true;
}
