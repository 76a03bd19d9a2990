/*
 * Swift package environment requesting 125Mi memory and 880m CPU under a 3Gi limit. It is not
 * allowed in FedRAMP and never allocates an environment.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.SwiftPm;

[ExcludeFromCodeCoverage]
public sealed class SwiftPm : ExecutionEnvironment
{
    internal SwiftPm()
        : base(
            nameof(SwiftPm),
            DependencyType.SwiftPm,
            "cx-swiftpm-cli:898455a")
    {
    }

    protected override string MemoryRequest => "125Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "880m";
}
