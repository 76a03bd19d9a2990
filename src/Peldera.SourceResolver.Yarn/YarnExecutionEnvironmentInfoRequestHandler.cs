/*
 * Handles YarnExecutionEnvironmentInfoRequest entirely through the base handler, supplying the
 * Yarn command executor for it to run. The constructor only passes its three services on, executor
 * first, in the order the base takes them.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.Yarn.Services;

namespace Peldera.SourceResolver.Yarn;

[ExcludeFromCodeCoverage]
internal sealed class YarnExecutionEnvironmentInfoRequestHandler : BaseExecutionEnvironmentInfoRequestHandler<YarnExecutionEnvironmentInfoRequest>
{
    public YarnExecutionEnvironmentInfoRequestHandler(IExtendedLogger logger,
        IYarnCommandExecutor commandExecutor,
        IExecutionEnvironmentCollector executionEnvironmentCollector) : base(commandExecutor, logger, executionEnvironmentCollector)
    {
    }
}
