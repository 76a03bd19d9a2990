/*
 * Describes the GoModules execution environment, with its image tag and resources of 200Mi
 * request, 3Gi limit and 500m CPU; it forwards allocateEnvironment (default false) and reports
 * IsAllowedInFedRamp as true.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.GoModules;

[ExcludeFromCodeCoverage]
public sealed class GoModules : ExecutionEnvironment
{
    internal GoModules(bool allocateEnvironment = false) : base(
        "GoModules",
        DependencyType.GoModules,
        "cx-gomodules-cli:94381d7",allocateEnvironment
    )
    {
    }

    protected override string MemoryRequest => "200Mi";
    protected override string MemoryLimit => "3Gi";
    protected override string CpuRequest => "500m";

    public override bool IsAllowedInFedRamp => true;
}
