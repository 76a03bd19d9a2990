/*
 * Handler for RubyGems environment-info requests with no logic of its own: it passes the RubyGems
 * command executor, logger and environment collector to the generic base handler, so all of its
 * behaviour comes from that base.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.RubyGems.CommandExecution;

namespace Peldera.SourceResolver.RubyGems;

[ExcludeFromCodeCoverage]
internal sealed class RubyGemsExecutionEnvironmentInfoRequestHandler : BaseExecutionEnvironmentInfoRequestHandler<RubyGemsExecutionEnvironmentInfoRequest>
{
    public RubyGemsExecutionEnvironmentInfoRequestHandler(IExtendedLogger logger,
        IRubyGemsCommandExecutorService commandExecutor,
        IExecutionEnvironmentCollector executionEnvironmentCollector) : base(commandExecutor, logger, executionEnvironmentCollector)
    {
    }
}
