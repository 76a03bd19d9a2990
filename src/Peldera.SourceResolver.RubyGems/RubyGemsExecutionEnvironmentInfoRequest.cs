/*
 * Request object carrying the execution environment whose details should be gathered, and the type
 * that the RubyGems info request handler is generic over.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.RubyGems;

[ExcludeFromCodeCoverage]
public sealed class RubyGemsExecutionEnvironmentInfoRequest : IExecutionEnvironmentInfoRequest
{
    [UsedImplicitly] public ExecutionEnvironment ExecutionEnvironment { get; }
    public RubyGemsExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
    {
        ExecutionEnvironment = executionEnvironment;
    }
}
