/*
 * Sbt environment requesting 570Mi memory and 1650m CPU under a 3Gi limit. It is not allowed in
 * FedRAMP and never allocates an environment.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Sbt;

[ExcludeFromCodeCoverage]
public sealed class Sbt : ExecutionEnvironment
{
    internal Sbt()
        : base(
            nameof(Sbt),
            DependencyType.Sbt,
            "cx-sbt-cli:g137fa3a")
    {
    }

    protected override string MemoryRequest => "570Mi";

    protected override string MemoryLimit => "3Gi";

    protected override string CpuRequest => "1650m";
}
