/*
 * Calls the engine as a host would, for the engine calls the offline verb does not reach. The first argument
 * picks one section:
 *   sandbox [maven-folder]   Kubernetes modules (stand-ins on PATH): creates a sandbox and a package-managers sandbox
 *                            through ISourceResolver, prints their names and events, and runs a Maven command in the
 *                            package-managers container through ContainerCommandExecutor.
 *   results [folder]         scans the folder (samples/yarn), stores the result through IScanResultsProvider into the
 *                            loopback results API stand-in (names matching ^color- obfuscated; the client posts
 *                            manifests and warnings 3 items a chunk, dependencies and fingerprints whole) and
 *                            prints what it kept; then downloads a scan's code from the Repostore stand-in keeping
 *                            only app/**.
 */
using System.Diagnostics;
using Autofac;
using GrpcRepostoreSourcesFetcher;
using Microsoft.Extensions.Logging;
using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Context;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.CodeDownloader;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.SandboxManagement;
using Peldera.SourceResolver.ScanResults;
using ScanResultsApi;
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace EngineExample;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        using var loggerFactory = LoggerFactory.Create(logging => logging.AddSimpleConsole(console => console.SingleLine = true));
        IExtendedLogger logger = new ExtendedLogger(loggerFactory.CreateLogger("EngineExample"));
        switch (args.FirstOrDefault())
        {
            case "sandbox":
                return await RunSandboxAsync(logger, args.ElementAtOrDefault(1) ?? "samples/maven");
            case "results":
                await RunResultsAsync(logger, Path.GetFullPath(args.ElementAtOrDefault(1) ?? "samples/yarn"));
                return 0;
            default:
                Console.Error.WriteLine("usage: EngineExample sandbox [maven-folder] | results [folder]");
                return 1;
        }
    }

    // ---- sandbox: sandboxes on a Kubernetes cluster and a Maven command in one of their containers ----

    private static async Task<int> RunSandboxAsync(IExtendedLogger logger, string mavenFolder)
    {
        // The container settings pick the Kubernetes modules; this process plays the resolver's pod, which the cluster holds.
        Environment.SetEnvironmentVariable("IsKubernetes", "true");
        Environment.SetEnvironmentVariable("HOSTNAME", "example-source-resolver-0");
        var podManifest = Path.Combine(Path.GetTempPath(), "example-source-resolver.yaml");
        await File.WriteAllTextAsync(podManifest, """
            apiVersion: v1
            kind: Pod
            metadata:
              name: example-source-resolver-0
            spec:
              nodeName: node-1
              serviceAccountName: source-resolver
              containers:
              - name: source-resolver
                image: source-resolver:local
            """);
        await Process.Start("kubectl", ["apply", "-f", podManifest])!.WaitForExitAsync();

        // The scan's code lies on the volume the sandbox shares with its package-manager containers.
        var scanArguments = new ScanArguments { InternalExecutionId = "example", ScanTimeoutInSeconds = 600, ProjectName = "maven" };
        var codeFolder = $"/tmp/scans/{scanArguments.InternalExecutionId}/code";
        foreach (var file in Directory.EnumerateFiles(mavenFolder, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(codeFolder, Path.GetRelativePath(mavenFolder, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, overwrite: true);
        }

        var builder = ScaResolver.Program.CreateContainerBuilder(new ScaResolverConfiguration(), logger);
        builder.RegisterModule<ContainersCommandExecutorRegistrar>();
        builder.RegisterInstance<IContextFeatureFlagsEvaluator>(new SecureSandboxFlag());
        await using var container = builder.Build();
        var sourceResolver = container.Resolve<ISourceResolver>();

        var sandbox = await sourceResolver.CreateSandbox(new SandboxParameters
        {
            ScanArguments = scanArguments, ExecutionEnvironments = [ExecutionEnvironment.Maven]
        });
        Console.WriteLine($"sandbox: {sandbox}");
        await sourceResolver.LogSandboxEvents(sandbox);

        // Inside the sandbox the scan is set up, and its package managers get a Job of their own.
        container.Resolve<IScanSettingsBuilder>().SetupScan(scanArguments);
        container.Resolve<ICancellationTokenProvider>().SetScanCancellationToken(scanArguments.ScanTimeoutInSeconds);
        var packageManagers = await sourceResolver.CreatePackageManagersSandbox([ExecutionEnvironment.Maven]);
        Console.WriteLine($"package managers: {packageManagers}");
        await sourceResolver.LogSandboxEvents(packageManagers);

        var result = await container.Resolve<ICommandExecutor>().ExecuteCommand(new CommandRequest($"{codeFolder}/core",
            "mvn -B -q -s ../settings.xml dependency:tree -DoutputFile=tree.txt && cat tree.txt", ExecutionEnvironment.Maven));
        Console.WriteLine($"mvn in the maven container (exit {result.ExitCode}):\n{result.Output}{result.Error}");
        return result.Success ? 0 : 1;
    }

    /// <summary>The host's flags: package managers run in a secure sandbox of their own.</summary>
    private sealed class SecureSandboxFlag : IContextFeatureFlagsEvaluator
    {
        public string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context) =>
            featureFlagKey == nameof(IFeatureFlags.ScaSecureSandbox) ? "on" : "off";
    }

    // ---- results: a scan's evidences stored through the results API, and a scan's code downloaded ----

    private static async Task RunResultsAsync(IExtendedLogger logger, string scanPath)
    {
        using var resultsApi = new LocalScanResultsServer();
        var repostoreRoot = Directory.CreateTempSubdirectory("repostore").FullName;
        using var repostore = new LocalRepostoreServer(repostoreRoot);
        // The engine's settings are read from environment variables: the stand-ins' addresses, and the chunk size.
        Environment.SetEnvironmentVariable("ScanResultsApi", resultsApi.Address);
        Environment.SetEnvironmentVariable("RepostoreGrpc", repostore.Address);
        Environment.SetEnvironmentVariable("ScanResultsPostInChunks", "3");
        Environment.SetEnvironmentVariable("IsCloud", "false");

        var configuration = new ScaResolverConfiguration { ProjectName = Path.GetFileName(scanPath) };
        var builder = ScaResolver.Program.CreateContainerBuilder(configuration, logger);
        builder.RegisterInstance(ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>()).As<ISourceResolverConfiguration>();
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
            featureFlagKey == nameof(IFeatureFlags.ScaObfuscationEnabled) ? "on" : "off";
    }
}
