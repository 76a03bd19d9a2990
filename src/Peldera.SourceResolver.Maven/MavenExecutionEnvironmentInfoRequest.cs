/*
 * A request object that names the execution environment whose information is wanted. The generic
 * base of MavenExecutionEnvironmentInfoRequestHandler ties that handler to this type.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Maven;

[ExcludeFromCodeCoverage]
public sealed class MavenExecutionEnvironmentInfoRequest : IExecutionEnvironmentInfoRequest
{
    public ExecutionEnvironment ExecutionEnvironment { get; }

    public MavenExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
    {
        ExecutionEnvironment = executionEnvironment;
    }
}
