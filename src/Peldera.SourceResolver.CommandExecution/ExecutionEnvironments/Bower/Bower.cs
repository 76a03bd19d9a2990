/*
 * Describes the Bower execution environment: its name, dependency type and container image tag,
 * plus Kubernetes-style resource strings of 34Mi memory request, 1Gi limit and 194m CPU request.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Bower;

[ExcludeFromCodeCoverage]
public sealed class Bower : ExecutionEnvironment
{
    internal Bower() : base(
        "Bower", DependencyType.Bower, "cx-bower-cli:6e91587")
    {
    }

    protected override string MemoryRequest => "34Mi";
    protected override string MemoryLimit => "1Gi";
    protected override string CpuRequest => "194m";
}
