/*
 * ExecutionEnvironmentInfo is an immutable record. Its With methods return copies with one pair of
 * values replaced, so package-manager and language versions can be filled in separate steps
 * starting from Empty. The generic handler serves any request that carries an execution
 * environment. It awaits the executor's info, logs all four values and forwards them to the
 * metrics collector.
 */
using MediatR;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;

namespace Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

/// <summary>
/// The package manager and language versions found in an execution environment.
/// </summary>
public sealed record ExecutionEnvironmentInfo(string PackageManager, string PackageManagerVersion, string Language, string LanguageVersion)
{
    /// <summary>
    /// A single shared instance; the With methods never change it and return new copies instead.
    /// </summary>
    public static ExecutionEnvironmentInfo Empty { get; } = new(string.Empty, string.Empty, string.Empty, string.Empty);

    public ExecutionEnvironmentInfo WithPackageManagerInfo(string packageManager, string version) =>
        this with { PackageManager = packageManager, PackageManagerVersion = version };

    public ExecutionEnvironmentInfo WithLanguageInfo(string language, string version) =>
        this with { Language = language, LanguageVersion = version };
}

/// <summary>
/// Answers a package manager's info request: asks its command executor for the versions, logs
/// them and sends them as execution-environment metrics.
/// </summary>
public abstract class BaseExecutionEnvironmentInfoRequestHandler<TRequest>(
    IExecutionEnvironmentInfoCommandExecutor commandExecutor,
    IExtendedLogger logger,
    IExecutionEnvironmentCollector executionEnvironmentCollector) : IRequestHandler<TRequest>
    where TRequest : IExecutionEnvironmentInfoRequest
{
    public async Task Handle(TRequest request, CancellationToken cancellationToken)
    {
        var info = await commandExecutor.GetExecutionEnvironmentInfo(request.ExecutionEnvironment);
        logger.Info($"Execution environment {request.ExecutionEnvironment.Env}: {info.PackageManager} {info.PackageManagerVersion}, {info.Language} {info.LanguageVersion}.");
        // Only the package manager, language and their versions are sent; the other five arguments
        // get string.Empty.
        executionEnvironmentCollector.CollectExecutionEnvironmentMetrics(info.PackageManager, info.PackageManagerVersion, string.Empty,
            string.Empty, info.Language, info.LanguageVersion, string.Empty, string.Empty, string.Empty);
    }
}
