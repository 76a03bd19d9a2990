/*
 * The command line's start: parses the offline verb into a ScaResolverConfiguration, builds the
 * container from the registrar modules and runs the scan of the folder, writing the results file
 * the configuration names.
 */
using Autofac;
using CommandLine;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NReco.Logging.File;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.Maven;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.Pnpm;
using Peldera.SourceResolver.RubyGems;
using Peldera.SourceResolver.Yarn;
using ScaResolver.CommandLineArgs.PackageManagers;
using ScaResolver.Configuration;
using ScaResolver.Configuration.SourceResolver;
using ScaResolver.Utils;
using ScaResolver.Verbs.Offline;

namespace ScaResolver;

/// <summary>
/// Entry point of the command line, whose CreateContainerBuilder is also reused by other hosts such
/// as the engine example.
/// </summary>
public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        // Enum options are matched regardless of case, and help and parse errors go to stderr, so
        // stdout stays free for the scan's console log.
        using var parser = new Parser(settings =>
        {
            settings.CaseInsensitiveEnumValues = true;
            settings.HelpWriter = Console.Error;
        });

        // Only the offline flags type is parsed. Any parse failure returns GeneralError without
        // scanning or creating any log files.
        return await parser.ParseArguments<OfflineConfigurationFlags>(args)
            .MapResult(RunOfflineAsync, _ => Task.FromResult((int)ErrorCodes.GeneralError));
    }

    /// <summary>
    /// Runs the scan; a failure prints its message and exits with the exception's error code (1 when it has
    /// none), and --bypass-exitcode exits 0 whatever happened.
    /// </summary>
    public static async Task<int> RunOfflineAsync(OfflineConfigurationFlags flags)
    {
        try
        {
            return await ScanAsync(flags);
        }
        catch (Exception exception)
        {
            await Console.Error.WriteLineAsync(exception.Message);
            // Exceptions that are not ScanExecutionException also map to GeneralError.
            return flags.BypassExitCode ? (int)ErrorCodes.Success : (int)((exception as ScanExecutionException)?.ErrorCode ?? ErrorCodes.GeneralError);
        }
    }

    /// <summary>
    /// The order matters: the configuration comes first because the log file path depends on it.
    /// The logger is needed to build the container, and the container supplies the analyzers and
    /// the resolver.
    /// </summary>
    private static async Task<int> ScanAsync(OfflineConfigurationFlags flags)
    {
        // With no path given, the current directory is used. It is made absolute so the project
        // name is the folder's name, for example "." in /work/app gives "app".
        var scanPath = Path.GetFullPath(flags.ScanPath ?? ".");
        // These values are defaults that the parsed flags' handling may replace.
        var configuration = flags.HandleConfigurationFlags(new ScaResolverConfiguration
        {
            ProjectName = Path.GetFileName(scanPath),
            LogsDirectory = Path.Combine(Path.GetTempPath(), "ScaResolver", "logs"),
            ContainersImagesCacheDirectory = Path.Combine(Path.GetTempPath(), "ScaResolver", "images"),
            ResolverResultPath = "."
        });

        // Each run logs to the console and to its own file, named from the project and the local
        // time down to milliseconds. Quiet forces Warning; otherwise LogLevel is used, or "info"
        // when it is unset.
        using var loggerFactory = LoggerFactory.Create(logging => logging
            .AddSimpleConsole(console => console.SingleLine = true)
            .AddFile(Path.Combine(configuration.LogsDirectory, $"{configuration.ProjectName}-{DateTime.Now:yyyyMMdd-HHmmssfff}.log"))
            .SetMinimumLevel(configuration.Quiet ? LogLevel.Warning : (configuration.LogLevel ?? "info").ToLogLevel()));
        IExtendedLogger logger = new ExtendedLogger(loggerFactory.CreateLogger("ScaResolver"));
        // Needs the logger, so it runs only after the logger exists.
        configuration.WarnIfUvParametersWithoutUvPackageManager(logger);

        // Declared after the logger factory, so the container is disposed first, and its
        // components can still log while they shut down.
        await using var container = CreateContainerBuilder(configuration, logger).Build();

        // Materialized once so every analyzer gets the same list. Paths are relative to the scan
        // root, for example /work/app/core/pom.xml becomes "core/pom.xml".
        var relativeFilePaths = Directory.EnumerateFiles(scanPath, "*", SearchOption.AllDirectories)
            .Select(path => Path.GetRelativePath(scanPath, path)).ToList();
        var executionEnvironments = new List<ExecutionEnvironment>();
        // Every registered analyzer is asked in turn, and their environments are concatenated
        // without removing duplicates.
        foreach (var analyzer in container.Resolve<IEnumerable<IExecutionEnvironmentAnalyzer>>())
        {
            executionEnvironments.AddRange(await analyzer.GetExecutionEnvironment(relativeFilePaths, scanPath));
        }

        var scanTask = container.Resolve<ISourceResolver>().ScanProjectAsync(scanPath, ToScanArguments(configuration),
            executionEnvironments, new PrivateDependencyInfo
            {
                PrivateDependencyName = configuration.PrivateDependencyName,
                PrivateDependencyType = configuration.PrivateDependencyType,
                PrivateDependencyVersion = configuration.PrivateDependencyVersion
            });
        // scanTask.Result is read below only after this wait.
        await scanTask.AwaitScanResolutionAsync(logger);

        // Written before the manifest check, so the results file exists even when the run then
        // fails because of BreakOnManifestFailure.
        await File.WriteAllTextAsync(configuration.ResolverResultPath, JsonConvert.SerializeObject(scanTask.Result, Formatting.Indented));
        logger.Info($"Results written to {configuration.ResolverResultPath}");
        // Five statuses count as success. Any other status lists the manifest as "file (status)"
        // so the error names each failure.
        var failedManifests = scanTask.Result.DependencyResolutionResults.Where(result => result.DependencyResolverStatus is not (DependencyResolverStatus.Success
            or DependencyResolverStatus.Succeed or DependencyResolverStatus.Resolved or DependencyResolverStatus.FullyResolved
            or DependencyResolverStatus.FullyResolvedWithPrivate)).Select(result => $"{result.PackageManagerFile} ({result.DependencyResolverStatus})").ToList();
        // Without BreakOnManifestFailure, failed manifests do not change the exit code. The
        // exception is caught in RunOfflineAsync, which prints it and returns its code, or Success
        // under --bypass-exitcode.
        if (configuration.BreakOnManifestFailure && failedManifests.Count > 0)
        {
            throw new ScanExecutionException($"Manifest resolution failed: {string.Join(", ", failedManifests)}", ErrorCodes.GeneralError, null);
        }

        return (int)ErrorCodes.Success;
    }

    /// <summary>The engine's registrations for this program; an engine caller can add its own before building.</summary>
    public static ContainerBuilder CreateContainerBuilder(ScaResolverConfiguration configuration, IExtendedLogger logger)
    {
        // When a single service is resolved, the last registration wins. A caller's registrations
        // added after these therefore replace them, as the example host does for
        // ISourceResolverConfiguration and the feature-flag evaluator.
        var builder = new ContainerBuilder();
        builder.RegisterInstance(logger).As<IExtendedLogger>();
        builder.RegisterInstance(configuration).As<IScaResolverConfiguration>();
        builder.RegisterInstance(new SourceResolverScaResolverConfiguration()).As<ISourceResolverConfiguration>();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<MavenRegistrarModule>();
        builder.RegisterModule<RubyGemsRegistrarModule>();
        builder.RegisterModule<PnpmRegistrarModule>();
        builder.RegisterModule<YarnRegistrarModule>();
        // Registered last of the modules, so its registrations take precedence over the earlier
        // modules for any service they share.
        builder.RegisterModule<Peldera.SourceResolver.ScaResolver.ScaResolverRegistrar>();
        return builder;
    }

    /// <summary>
    /// Exclude patterns are split on commas, trimmed, and stripped of empty entries, so " a, ,b"
    /// gives ["a","b"] and null gives none. Minutes become seconds, so 30 gives 1800. The disable
    /// flags are inverted, Uv resolution is used only for the Uv package manager, and dependencies
    /// are always resolved locally.
    /// </summary>
    private static ScanArguments ToScanArguments(ScaResolverConfiguration configuration) => new()
    {
        ProjectName = configuration.ProjectName,
        ExcludePatterns = new ScanFilePattern(configuration.ExcludePatterns?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? []),
        OverrideDefaultExcludePattern = configuration.OverrideDefaultExcludes,
        IgnoreDevDependencies = configuration.IgnoreDevDependencies,
        IgnoreTestDependencies = configuration.IgnoreTestDependencies,
        IgnoreProvidedDependencies = configuration.IgnoreProvidedDependencies,
        OverrideMavenCache = configuration.OverrideMavenCache,
        ShouldResolveDependenciesLocally = true,
        ExtractArchives = configuration.ExtractArchives,
        ExtractDepth = configuration.ExtractDepth,
        IncludeArchiveFiles = configuration.IncludeArchiveFiles,
        IncludeExtensionlessArchives = configuration.IncludeExtensionlessArchives,
        ScanTimeoutInSeconds = configuration.ResolverTimeoutMinutes * 60,
        Proxies = configuration.Proxies,
        ParameterSanitization = !configuration.DisableParameterSanitization,
        AdditionalScanArguments = configuration.AdditionalScanArguments,
        AdditionalManifestPatterns = configuration.AdditionalManifestPatterns,
        GradleDevDependenciesScopes = configuration.GradleDevDependenciesScopes,
        GradlePluginDependenciesScopes = configuration.GradlePluginDependenciesScopes,
        GradleIncludedScopes = configuration.GradleIncludeScopes,
        GradleExcludedScopes = configuration.GradleExcludedScopes,
        GradleModulesToIgnore = configuration.GradleModulesToIgnore,
        GradleModulesToInclude = configuration.GradleModulesToInclude,
        NugetCliPath = configuration.NugetCliPath,
        PipDepTreeVersion = configuration.PipDepTreeVersion,
        GraphvizVersion = configuration.GraphvizVersion,
        IvyReportTarget = configuration.IvyReportTarget,
        IvyReportFilesDir = configuration.IvyReportFilesDir,
        NetRcPath = configuration.NetRcPath,
        UseUvResolution = configuration.PythonPackageManager == PythonPackageManager.Uv,
        DeltaScanOnPrem = !configuration.DisableDeltaScan,
        EnableSbomFirst = configuration.EnableSbomFirst,
        SbomPackagesOnly = configuration.SbomPackagesOnly,
        SbomBinariesOnly = configuration.SbomBinariesOnly
    };
}
