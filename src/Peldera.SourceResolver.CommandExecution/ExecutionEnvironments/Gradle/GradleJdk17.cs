/*
 * Describes the Gradle environment on JDK 17: same dependency type, request and CPU as the other
 * Gradle variants, 3Gi limit, FedRAMP allowed, and no allocateEnvironment argument to its
 * constructor.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Gradle;

[ExcludeFromCodeCoverage]
public sealed class GradleJdk17 : ExecutionEnvironment
{
    internal GradleJdk17() : base(
        "GradleJdk17",
        DependencyType.Gradle,
        "cx-gradle-jdk17-cli:g702f420"
    )
    {
    }

    protected override string MemoryRequest => "1040Mi";
    protected override string MemoryLimit => "3Gi";
    protected override string CpuRequest => "3200m";

    public override bool IsAllowedInFedRamp => true;
}
