/*
 * Calls the engine as a host would, for the engine calls the offline verb does not reach. The first argument
 * picks one section:
 *   sandbox [maven-folder]   Kubernetes modules (stand-ins on PATH): creates a sandbox and a package-managers sandbox
 *                            through ISourceResolver, prints their names and events, and runs a Maven command in the
 *                            package-managers container through ContainerCommandExecutor.
 */
using System.Diagnostics;
using Autofac;
using Microsoft.Extensions.Logging;
using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Context;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.SandboxManagement;
using ScaResolver.Configuration;

namespace EngineExample;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        using var loggerFactory = LoggerFactory.Create(logging => logging.AddSimpleConsole());
        IExtendedLogger logger = new ExtendedLogger(loggerFactory.CreateLogger("EngineExample"));
        switch (args.FirstOrDefault())
        {
            case "sandbox":
                return await RunSandboxAsync(logger, args.ElementAtOrDefault(1) ?? "samples/maven");
            default:
                Console.Error.WriteLine("usage: EngineExample sandbox [maven-folder]");
                return 1;
        }
    }

    // ---- sandbox: sandboxes on a Kubernetes cluster and a Maven command in one of their containers ----

    private static async Task<int> RunSandboxAsync(IExtendedLogger logger, string mavenFolder)
    {
        // The 004 settings pick the Kubernetes modules; this process plays the resolver's pod, which the cluster holds.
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
            "mvn -B -o -q dependency:tree -DoutputFile=tree.txt && cat tree.txt", ExecutionEnvironment.Maven));
        Console.WriteLine($"mvn in the maven container (exit {result.ExitCode}):\n{result.Output}{result.Error}");
        return result.Success ? 0 : 1;
    }

    /// <summary>The host's flags: package managers run in a secure sandbox of their own.</summary>
    private sealed class SecureSandboxFlag : IContextFeatureFlagsEvaluator
    {
        public string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context) =>
            featureFlagKey == nameof(IFeatureFlags.ScaSecureSandbox) ? "on" : "off";
    }
}
