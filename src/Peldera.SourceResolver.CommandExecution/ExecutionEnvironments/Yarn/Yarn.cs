/*
 * Yarn environment requesting 850Mi memory and 1130m CPU under a 3Gi limit. It is not allowed in
 * FedRAMP and never allocates an environment.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Yarn;

[ExcludeFromCodeCoverage]
public sealed class Yarn : ExecutionEnvironment
{
    internal Yarn()
        : base(
            nameof(Yarn),
            DependencyType.Yarn,
            "cx-yarn-cli:e24b697")
    {
    }

    protected override string MemoryRequest => "850Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "1130m";
}
