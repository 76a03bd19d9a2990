/*
 * Describes the CocoaPods execution environment with its image tag and resources (15Mi request,
 * 1Gi limit, 20m CPU); allocateEnvironment defaults to false and is passed through to the base
 * constructor.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.CocoaPods;

[ExcludeFromCodeCoverage]
public sealed class CocoaPods : ExecutionEnvironment
{
    internal CocoaPods(bool allocateEnvironment = false) : base(
        "CocoaPods",
        DependencyType.CocoaPods,
        "cx-cocoapods-cli:4aefd16",allocateEnvironment
    )
    {
    }

    protected override string MemoryRequest => "15Mi";
    protected override string MemoryLimit => "1Gi";
    protected override string CpuRequest => "20m";
}
