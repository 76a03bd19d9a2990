/*
 * Runs a whole dependency scan and exposes the sandbox operations around it. ScanProjectAsync sets
 * the timeout token and has the settings builder merge arguments and build and publish contexts.
 * It then sends a MediatR request describing each known package-manager environment, runs the scan
 * executor under a timer, and clears the contexts when the scan ends. Each public operation
 * resolves its workers from a fresh child lifetime scope disposed when the call returns. Failures
 * of the environment info step and of the ready-made result check are logged and absorbed, while
 * sandbox creation errors are logged and rethrown.
 */
using Autofac;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Bower;
using Peldera.SourceResolver.CocoaPods;
using Peldera.SourceResolver.Composer;
using Peldera.SourceResolver.Cpan;
using Peldera.SourceResolver.GoModules;
using Peldera.SourceResolver.Gradle;
using Peldera.SourceResolver.Ivy;
using Peldera.SourceResolver.Maven;
using Peldera.SourceResolver.Npm;
using Peldera.SourceResolver.Nuget;
using Peldera.SourceResolver.Pip;
using Peldera.SourceResolver.Poetry;
using Peldera.SourceResolver.RubyGems;
using Peldera.SourceResolver.Sbt;
using Peldera.SourceResolver.ScaResolverResults;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.SandboxManagement;
using Peldera.SourceResolver.SandboxManagement.Exceptions;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;
using MediatR;
using Peldera.SourceResolver.SwiftPm;
using Peldera.SourceResolver.Uv;
using Peldera.SourceResolver.Yarn;

namespace Peldera.SourceResolver
{
    [ExcludeFromCodeCoverage]
    public sealed class SourceResolver: ISourceResolver
    {
        private readonly IScanSettingsBuilder _scanSettingsBuilder;
        /// <summary>
        /// Parent scope; each operation begins a child scope from it, so the services it resolves
        /// are disposed at the end of that call.
        /// </summary>
        private readonly ILifetimeScope _context;
        private readonly IMediator _mediator;
        private readonly IExtendedLogger _logger;
        private readonly ICancellationTokenProvider _cancellationTokenProvider;

        public SourceResolver(ILifetimeScope context,
            IMediator mediator,
            IExtendedLogger logger,
            IScanSettingsBuilder scanSettingsBuilder,
            ICancellationTokenProvider cancellationTokenProvider)
        {
            _logger = logger;
            _context = context;
            _mediator = mediator;
            _scanSettingsBuilder = scanSettingsBuilder;
            _cancellationTokenProvider = cancellationTokenProvider;
        }

        public async Task<SourceResolverResult> ScanProjectAsync(string projectPath, ScanArguments scanArguments,
            IReadOnlyCollection<ExecutionEnvironment> executionEnvironments)
        {
            // Delegates with a new default PrivateDependencyInfo for callers that have no private
            // dependency details.
            return await ScanProjectAsync(projectPath, scanArguments, executionEnvironments, new PrivateDependencyInfo());
        }

        public async Task<SourceResolverResult> ScanProjectAsync(string projectPath, ScanArguments scanArguments,
            IReadOnlyCollection<ExecutionEnvironment> executionEnvironments, IPrivateDependencyInfo privateDependencyInfo)
        {
            Ensure.NotNull(nameof(scanArguments), scanArguments);
            Ensure.NotNullOrWhitespace(nameof(projectPath), projectPath);

            _cancellationTokenProvider.SetScanCancellationToken(scanArguments.ScanTimeoutInSeconds);
            // Arguments are merged with feature flags here before InitializeContexts reads them,
            // and the contexts are published only once both exist.
            _scanSettingsBuilder.SetupScan(scanArguments);

            var (userContext, projectContext) =
                await _scanSettingsBuilder.InitializeContexts(scanArguments, privateDependencyInfo, projectPath);

            _scanSettingsBuilder.SetupScanContexts(projectContext, userContext);

            try
            {
                // Environments whose key has no mapping produce null and are skipped. The try
                // wraps the whole loop, so an error on one environment stops info requests for the
                // rest but not the scan.
                foreach (var executionEnvironment in executionEnvironments)
                {
                    var request = GetExecutionEnvironmentInfoRequest(executionEnvironment);

                    if (request != null)
                    {
                        await _mediator.Send(request);
                    }
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation leaves the method once the contexts are reset; any other error is
                // logged and the scan below still runs.
                _logger.Error("Unable to check execution environments info.", ex);
            }
            catch (OperationCanceledException)
            {
                _scanSettingsBuilder.CleanScanContexts();
                throw;
            }

            try
            {
                // The collector and executor come from a child scope disposed after the scan is
                // awaited, and the scan's duration is collected under the name ScanTime.
                await using var scope = _context.BeginLifetimeScope();
                var executionTimeCollector = scope.Resolve<IExecutionTimeCollector>();
                var scanExecutor = scope.Resolve<IScanExecutor>();
                return await executionTimeCollector.CollectExecutionTimeAsync(() => scanExecutor.ScanProjectAsync(executionEnvironments),
                    MetricNames.ProjectScanTime);
            }
            finally
            {
                // Contexts are reset whether the scan returns or throws, so the providers do not
                // keep this scan's contexts after it ends.
                _scanSettingsBuilder.CleanScanContexts();
            }
        }

        public async Task<SourceResolverResult> CheckIfScaResolverResult(
            ScanArguments scanArguments, string projectPath)
        {
            try
            {
                await using var scope = _context.BeginLifetimeScope();
                // A non-null result means the project is a ready-made ScaResolver result and is
                // returned as is; null falls through to the null return below.
                var checkResult = await scope.Resolve<IScaResolverChecker>()
                    .CheckIfItComesFromScaResolver(projectPath);

                if (checkResult != null)
                {
                    return checkResult;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error checking if the received zip is a result from ScaResolver.", e);
                // A failed check yields a new default SourceResolverResult rather than null, so
                // callers can tell it apart from a project that is not such a result.
                return new SourceResolverResult();
            }

            return null;
        }

        public async Task<string> CreateSandbox(SandboxParameters sandboxParameters)
        {
            try
            {
                await using var scope = _context.BeginLifetimeScope();
                return await scope.Resolve<ISandboxCreator>()
                    .CreateSandbox(sandboxParameters);
            }
            catch (StartingSandboxException e)
            {
                // StartingSandboxException carries a Result that is logged alongside the error,
                // and the bare throw rethrows with the original stack.
                _logger.Error("Error creating the sandbox the scan was not performed.", e, e.Result);
                throw;
            }
            catch (Exception e)
            {
                _logger.Error("Error creating the sandbox the scan was not performed.", e);
                throw;
            }
            finally
            {
                // Clears the user and project contexts on every exit from sandbox creation,
                // whether it succeeds or fails.
                _scanSettingsBuilder.CleanScanContexts();
            }
        }

        /// <summary>
        /// Uses the same logging and rethrow as CreateSandbox, but leaves the user and project
        /// contexts as they are.
        /// </summary>
        public async Task<string> CreatePackageManagersSandbox(IEnumerable<ExecutionEnvironment> executionEnvironments)
        {
            try
            {
                await using var scope = _context.BeginLifetimeScope();
                return await scope.Resolve<ISandboxCreator>()
                    .CreatePackageManagersSandbox(executionEnvironments);
            }
            catch (StartingSandboxException e)
            {
                _logger.Error("Error creating the package managers sandbox the scan was not performed.", e, e.Result);
                throw;
            }
            catch (Exception e)
            {
                _logger.Error("Error creating the package managers sandbox the scan was not performed.", e);
                throw;
            }
        }

        public async Task LogSandboxEvents(string resourceName)
        {
            try
            {
                await using var scope = _context.BeginLifetimeScope();
                var result = await scope.Resolve<ISandboxCreator>()
                    .GetSandboxEvents(resourceName);

                // The events returned for the resource are passed to the log as extra data.
                _logger.Info("Events triggered in the cluster for this resource.", result);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so a failure to read events never fails the
                // caller.
                _logger.Error("Error getting the sandbox events.", e);
            }
        }

        /// <summary>
        /// Maps an environment's Key to its info request with a case-sensitive string match. NPM
        /// and PYTHON also check Env: Key PYTHON with Env Uv gives a Uv request and any other Env a
        /// Pip request, and Key NPM with Env Lerna gives a Lerna request. An unlisted key, such as
        /// npm in lower case, gives null, which the caller skips.
        /// </summary>
        private static IRequest GetExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
        {
            return executionEnvironment.Key switch
            {
                "BOWER" => new BowerExecutionEnvironmentInfoRequest(executionEnvironment),
                "COCOAPODS" => new CocoaPodsExecutionEnvironmentInfoRequest(executionEnvironment),
                "COMPOSER" => new ComposerExecutionEnvironmentInfoRequest(executionEnvironment),
                "CPAN" => new CpanExecutionEnvironmentInfoRequest(executionEnvironment),
                "GOMODULES" => new GoModulesExecutionEnvironmentInfoRequest(executionEnvironment),
                "GRADLE" => new GradleExecutionEnvironmentInfoRequest(executionEnvironment),
                "IVY" => new IvyExecutionEnvironmentInfoRequest(executionEnvironment),
                "MAVEN" => new MavenExecutionEnvironmentInfoRequest(executionEnvironment),
                "NPM" => executionEnvironment.Env == "Lerna"
                    ? new LernaExecutionEnvironmentInfoRequest(executionEnvironment)
                    : new NpmExecutionEnvironmentInfoRequest(executionEnvironment),
                "NUGET" => new NugetExecutionEnvironmentInfoRequest(executionEnvironment),
                "PYTHON" => executionEnvironment.Env == "Uv"
                    ? new UvExecutionEnvironmentInfoRequest(executionEnvironment)
                    : new PipExecutionEnvironmentInfoRequest(executionEnvironment),
                "POETRY" => new PoetryExecutionEnvironmentInfoRequest(executionEnvironment),
                "RUBYGEMS" => new RubyGemsExecutionEnvironmentInfoRequest(executionEnvironment),
                "SBT" => new SbtExecutionEnvironmentInfoRequest(executionEnvironment),
                "SWIFTPM" => new SwiftPmExecutionEnvironmentInfoRequest(executionEnvironment),
                "YARN" => new YarnExecutionEnvironmentInfoRequest(executionEnvironment),
                _ => null
            };
        }
    }
}
