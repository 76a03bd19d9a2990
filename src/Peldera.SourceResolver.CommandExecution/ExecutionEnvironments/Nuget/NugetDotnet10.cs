/*
 * .NET 10 NuGet environment requesting 1Gi memory and 570m CPU under a 6Gi limit, allowed in
 * FedRAMP. Its shared instance allocates an environment, and it is not in the CodeArtifact key
 * set.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Nuget;

[ExcludeFromCodeCoverage]
public sealed class NugetDotnet10 : ExecutionEnvironment
{
    internal NugetDotnet10(bool allocateEnvironment = false)
        : base(
            nameof(NugetDotnet10),
            DependencyType.Nuget,
            "cx-nuget-net10-cli:f6bf892",
            allocateEnvironment)
    {
    }

    protected override string MemoryRequest => "1Gi";

    protected override string MemoryLimit => "6Gi";

    protected override string CpuRequest => "570m";

    public override bool IsAllowedInFedRamp => true;
}
