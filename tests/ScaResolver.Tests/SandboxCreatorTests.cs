/*
 * Runs the Kubernetes sandbox path end to end, with container commands answered by the scripts in
 * stubs/containers, which are put first on PATH. The test builds the program's Autofac container
 * with only the secure-sandbox flag on and creates the scan sandbox. It then sets up scan settings
 * and the cancellation token, and creates the package-managers sandbox. Last, it runs pwd in the
 * Maven environment and reads the package-managers sandbox events.
 */
using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Context;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.SandboxManagement;
using ScaResolver.Configuration;
using Xunit;

namespace ScaResolver.Tests;

/// <summary>
/// xUnit runs tests of one collection one after another, so sharing this collection keeps other
/// tests that change process-wide variables such as PATH from running alongside.
/// </summary>
[Collection("Process environment")]
public class SandboxCreatorTests
{
    /// <summary>
    /// Answers "on" only for the ScaSecureSandbox key and "off" for every other key.
    /// </summary>
    private sealed class SecureSandboxFlag : IContextFeatureFlagsEvaluator
    {
        public string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context) =>
            featureFlagKey == "ScaSecureSandbox" ? "on" : "off";
    }

    [Fact]
    public async Task SandboxesAreAppliedToTheClusterAndContainerCommandsRunInThePackageManagersJob()
    {
        // Walks up from the test output folder until one holds ScaResolver.sln, so the stubs
        // folder is found from the repository root.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "ScaResolver.sln"))) root = Path.GetDirectoryName(root)!;
        // Kept so PATH can be put back after the run.
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("CONTAINER_HOST_STAND_IN", Directory.CreateTempSubdirectory().FullName);
        // Joined with ':', the Unix PATH separator, so the stubs shadow any real container tools.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "containers") + ":" + path);
        Environment.SetEnvironmentVariable("IsKubernetes", "true");
        // The first 8 hex characters of a fresh GUID make the names unique per run, giving for
        // example sr-sbox-1a2b3c4d and pkg-mngrs-1a2b3c4d.
        var id = Guid.NewGuid().ToString("N")[..8];
        // The apostrophe in the folder name checks that the working directory reaches the
        // container with quoting intact, as the pwd output must match it exactly.
        Directory.CreateDirectory($"/tmp/scans/{id}/code/it's");
        var builder = Program.CreateContainerBuilder(new ScaResolverConfiguration(), new ExtendedLogger(NullLogger.Instance));
        builder.RegisterModule<ContainersCommandExecutorRegistrar>();
        // Registered after the module, so Autofac resolves this evaluator in place of any earlier
        // one.
        builder.RegisterInstance<IContextFeatureFlagsEvaluator>(new SecureSandboxFlag());
        await using var container = builder.Build();
        var scanArguments = new ScanArguments { InternalExecutionId = id, ScanTimeoutInSeconds = 600 };
        var sourceResolver = container.Resolve<ISourceResolver>();

        var sandbox = await sourceResolver.CreateSandbox(new SandboxParameters
            { ScanArguments = scanArguments, ExecutionEnvironments = [ExecutionEnvironment.Maven] });
        container.Resolve<IScanSettingsBuilder>().SetupScan(scanArguments);
        container.Resolve<ICancellationTokenProvider>().SetScanCancellationToken(600);
        var packageManagers = await sourceResolver.CreatePackageManagersSandbox([ExecutionEnvironment.Maven]);
        var result = await container.Resolve<ICommandExecutor>().ExecuteCommand(
            new CommandRequest($"/tmp/scans/{id}/code/it's", "pwd", ExecutionEnvironment.Maven));
        var events = await container.Resolve<ISandboxCreator>().GetSandboxEvents(packageManagers);
        // Restored before the asserts, so a failing assert leaves the process environment as it
        // found it.
        Environment.SetEnvironmentVariable("PATH", path);
        Environment.SetEnvironmentVariable("IsKubernetes", null);

        Assert.Equal(($"sr-sbox-{id}", $"pkg-mngrs-{id}"), (sandbox, packageManagers));
        Assert.Equal($"/tmp/scans/{id}/code/it's", result.Output.Trim());
        Assert.Contains("Started container maven", events);
    }
}
