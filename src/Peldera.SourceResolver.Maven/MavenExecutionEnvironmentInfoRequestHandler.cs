/*
 * Handles MavenExecutionEnvironmentInfoRequest entirely through the behavior inherited from
 * BaseExecutionEnvironmentInfoRequestHandler, supplying the Maven command executor, the logger and
 * the environment collector. The base constructor takes the executor first, unlike this
 * constructor's own parameter order.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Maven.CommandExecutor;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;


namespace Peldera.SourceResolver.Maven;

[ExcludeFromCodeCoverage]
internal sealed class MavenExecutionEnvironmentInfoRequestHandler : BaseExecutionEnvironmentInfoRequestHandler<MavenExecutionEnvironmentInfoRequest>
{
    public MavenExecutionEnvironmentInfoRequestHandler(
        IExtendedLogger logger, 
        IMavenCommandExecutor commandExecutor,
        IExecutionEnvironmentCollector executionEnvironmentCollector)
        : base(commandExecutor, logger, executionEnvironmentCollector)
    {
    }
}
