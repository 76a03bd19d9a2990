/*
 * Describes the Gradle environment on JDK 25 with a 3Gi limit, 1040Mi request and 3200m CPU; it
 * forwards allocateEnvironment (default false) to the base and is FedRAMP allowed.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Gradle;

[ExcludeFromCodeCoverage]
public sealed class GradleJdk25 : ExecutionEnvironment
{
    internal GradleJdk25(bool allocateEnvironment = false) : base(
        "GradleJdk25",
        DependencyType.Gradle,
        "cx-gradle-jdk25-cli:g702f420",allocateEnvironment
    )
    {
    }
    
    protected override string MemoryRequest => "1040Mi";
    protected override string MemoryLimit => "3Gi";
    protected override string CpuRequest => "3200m";

    public override bool IsAllowedInFedRamp => true;
}
