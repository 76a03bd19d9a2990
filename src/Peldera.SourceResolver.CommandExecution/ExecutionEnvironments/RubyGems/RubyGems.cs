/*
 * RubyGems environment requesting 15Mi memory and 20m CPU under a 1Gi limit. With no FedRAMP
 * override it reports false, and it never allocates.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.RubyGems;

[ExcludeFromCodeCoverage]
public sealed class RubyGems : ExecutionEnvironment
{
    internal RubyGems()
        : base(
            nameof(RubyGems),
            DependencyType.RubyGems,
            "cx-ruby-cli:84b5313")
    {
    }

    protected override string MemoryRequest => "15Mi";

    protected override string MemoryLimit => "1Gi";

    protected override string CpuRequest => "20m";
}
