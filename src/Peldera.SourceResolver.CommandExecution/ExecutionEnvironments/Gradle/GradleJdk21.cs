/*
 * Describes the Gradle environment on JDK 21, which, like JDK 11, has a 4Gi memory limit with
 * 1040Mi request and 3200m CPU; it forwards allocateEnvironment and is FedRAMP allowed.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Gradle;

[ExcludeFromCodeCoverage]
public sealed class GradleJdk21 : ExecutionEnvironment
{
    internal GradleJdk21(bool allocateEnvironment = false) : base(
    	"GradleJdk21",
    	DependencyType.Gradle,
    	"cx-gradle-jdk21-cli:g702f420",allocateEnvironment
    )
    {
    }

    protected override string MemoryRequest => "1040Mi";
    protected override string MemoryLimit => "4Gi";
    protected override string CpuRequest => "3200m";

    public override bool IsAllowedInFedRamp => true;
}
