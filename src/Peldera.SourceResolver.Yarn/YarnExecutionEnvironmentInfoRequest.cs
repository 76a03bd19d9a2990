/*
 * A request that names one execution environment for the Yarn info handler, which is typed on it.
 * The constructor sets the environment once and it never changes.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Yarn;

[ExcludeFromCodeCoverage]
public sealed class YarnExecutionEnvironmentInfoRequest : IExecutionEnvironmentInfoRequest
{
    [UsedImplicitly] public ExecutionEnvironment ExecutionEnvironment { get; }
    public YarnExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
    {
        ExecutionEnvironment = executionEnvironment;
    }
}
