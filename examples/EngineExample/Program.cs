/*
 * Calls the engine as a service using it would, through a container built the way Program.cs builds it.
 * The first argument picks the section:
 *   results [folder]  scans the folder (samples/yarn), stores the result through IScanResultsProvider into the
 *                     loopback results API stand-in (names matching ^color- obfuscated, 3 items a chunk) and prints
 *                     what it kept; then downloads a scan's code from the Repostore stand-in keeping only app/**.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Context;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.CodeDownloader;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.Maven;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.Pnpm;
using Peldera.SourceResolver.RubyGems;
using Peldera.SourceResolver.ScanResults;
using Peldera.SourceResolver.Yarn;
using GrpcRepostoreSourcesFetcher;
using ScanResultsApi;
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace EngineExample;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        switch (args.FirstOrDefault())
        {
            case "results":
                await RunResultsAsync(Path.GetFullPath(args.Length > 1 ? args[1] : "samples/yarn"));
                return 0;
            default:
                Console.Error.WriteLine("usage: EngineExample results [folder]");
                return 1;
        }
    }

    private static async Task RunResultsAsync(string scanPath)
    {
        using var resultsApi = new LocalScanResultsServer();
        var repostoreRoot = Directory.CreateTempSubdirectory("repostore").FullName;
        using var repostore = new LocalRepostoreServer(repostoreRoot);
        // The engine's settings are read from environment variables: the stand-ins' addresses, and the chunk size.
        Environment.SetEnvironmentVariable("ScanResultsApi", resultsApi.Address);
        Environment.SetEnvironmentVariable("RepostoreGrpc", repostore.Address);
        Environment.SetEnvironmentVariable("ScanResultsPostInChunks", "3");
        Environment.SetEnvironmentVariable("IsCloud", "false");

        using var loggerFactory = LoggerFactory.Create(logging => logging
            .AddSimpleConsole(console => console.SingleLine = true).SetMinimumLevel(LogLevel.Warning));
        IExtendedLogger logger = new ExtendedLogger(loggerFactory.CreateLogger("EngineExample"));
        var configuration = new ScaResolverConfiguration
        {
            ProjectName = Path.GetFileName(scanPath),
            LogsDirectory = Path.Combine(Path.GetTempPath(), "ScaResolver", "logs"),
            ContainersImagesCacheDirectory = Path.Combine(Path.GetTempPath(), "ScaResolver", "images"),
            ResolverResultPath = "."
        };

        var builder = new ContainerBuilder();
        builder.RegisterInstance(logger).As<IExtendedLogger>();
        builder.RegisterInstance(configuration).As<IScaResolverConfiguration>();
        builder.RegisterInstance(ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>()).As<ISourceResolverConfiguration>();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<MavenRegistrarModule>();
        builder.RegisterModule<RubyGemsRegistrarModule>();
        builder.RegisterModule<PnpmRegistrarModule>();
        builder.RegisterModule<YarnRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.ScaResolver.ScaResolverRegistrar>();
        // The feature-flag service a service would reach, in place of the command line's all-off flags.
        builder.RegisterInstance(new ObfuscationFlagOn()).As<IContextFeatureFlagsEvaluator>();
        await using var container = builder.Build();

        var relativeFilePaths = Directory.EnumerateFiles(scanPath, "*", SearchOption.AllDirectories)
            .Select(path => Path.GetRelativePath(scanPath, path)).ToList();
        var executionEnvironments = new List<ExecutionEnvironment>();
        foreach (var analyzer in container.Resolve<IEnumerable<IExecutionEnvironmentAnalyzer>>())
        {
            executionEnvironments.AddRange(await analyzer.GetExecutionEnvironment(relativeFilePaths, scanPath));
        }

        var scanArguments = new ScanArguments
        {
            ProjectName = configuration.ProjectName,
            TenantId = "example-tenant",
            ShouldResolveDependenciesLocally = true,
            ScanTimeoutInSeconds = 600,
            ProjectSettings = new ProjectSettings { ObfuscatePackagesPattern = "^color-" }
        };
        var scanTask = container.Resolve<ISourceResolver>().ScanProjectAsync(scanPath, scanArguments, executionEnvironments, new PrivateDependencyInfo());
        await scanTask.AwaitScanResolutionAsync(logger);

        // The scan sets its arguments for its own flow; the store runs in the caller's, so they are set here too.
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(scanArguments);
        var scanResultsProvider = container.Resolve<IScanResultsProvider>();
        await scanResultsProvider.StoreEvidencesAsync(scanArguments.ScanId, scanTask.Result);
        Console.WriteLine($"Stored scan {scanArguments.ScanId} of {scanPath}; the results API stand-in kept:");
        resultsApi.Print(Console.Out);
        var deltaScanId = Guid.NewGuid();
        await scanResultsProvider.CopyScanEvidencesDeltaScanAsync(scanArguments.ScanId, deltaScanId);
        Console.WriteLine($"Copied to delta scan {deltaScanId}: {resultsApi.Chunks(deltaScanId, "dependencies").Sum(chunk => chunk.Count)} dependencies kept for it");

        var downloadScanId = Guid.NewGuid();
        CopyFolder(Path.GetFullPath("samples/maven"), Path.Combine(repostoreRoot, downloadScanId.ToString()));
        var projectFolder = Path.Combine(Directory.CreateTempSubdirectory("code").FullName, "code");
        container.Resolve<ICancellationTokenProvider>().SetScanCancellationToken(60);
        await container.Resolve<IProjectCodeDownloader>().DownloadAndExtractCode(
            new ScanArguments { ScanId = downloadScanId, ReplaceWorkerProjectDownloadEnabled = true, ScanFilters = "app/**" }, projectFolder);
        Console.WriteLine($"Downloaded scan {downloadScanId} (samples/maven) from the Repostore stand-in with filter app/** into {projectFolder}:");
        foreach (var file in Directory.EnumerateFiles(projectFolder, "*", SearchOption.AllDirectories).Order())
        {
            Console.WriteLine($"  {Path.GetRelativePath(projectFolder, file)}");
        }
    }

    private static void CopyFolder(string source, string destination)
    {
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(destination, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
    }

    private sealed class ObfuscationFlagOn : IContextFeatureFlagsEvaluator
    {
        public string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context) =>
            featureFlagKey == "ScaObfuscationEnabled" ? "on" : "off";
    }
}
