/*
 * Describes the Composer execution environment: dependency type, container image tag and
 * Kubernetes-style resources of 39Mi memory request, 3Gi limit and 170m CPU request.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Composer;

[ExcludeFromCodeCoverage]
public sealed class Composer : ExecutionEnvironment
{
    internal Composer() : base(
		"Composer",
        DependencyType.Composer,
        "cx-composer-cli:g4f8a034"
    )
    {
    }

    protected override string MemoryRequest => "39Mi";
    protected override string MemoryLimit => "3Gi";
    protected override string CpuRequest => "170m";
}
