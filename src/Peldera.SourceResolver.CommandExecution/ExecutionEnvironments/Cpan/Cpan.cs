/*
 * Describes the Cpan execution environment, with its image tag and resources (125Mi request, 3Gi
 * limit, 880m CPU); unlike Bower, CocoaPods and Composer, it overrides IsAllowedInFedRamp to true.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Cpan;

[ExcludeFromCodeCoverage]
public sealed class Cpan : ExecutionEnvironment
{
    internal Cpan() : base(
        "Cpan",
        DependencyType.Cpan,
        "cx-cpan-cli:2bcd406"
    )
    {
    }

    protected override string MemoryRequest => "125Mi";
    protected override string MemoryLimit => "3Gi";
    protected override string CpuRequest => "880m";

    public override bool IsAllowedInFedRamp => true;
}
