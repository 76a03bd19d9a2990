/*
 * Creates sandboxes on the cluster: the template manager the tenant's secure-sandbox flag picks writes the Job
 * manifest to a temporary file, kubectl applies it, the waiter waits until its containers run, and the Job's name
 * is returned. A package-managers sandbox is only written by the secure manager; its name then routes the
 * container commands (ContainerInitializer.PackageManagersPodName). The events of a resource are read back with
 * kubectl.
 */
using System.IO.Abstractions;
using System.Text.Json;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.SandboxManagement.Exceptions;
using Peldera.SourceResolver.SandboxManagement.Kubernetes;

namespace Peldera.SourceResolver.SandboxManagement;

public sealed class SandboxCreator(
    IScanSettingsBuilder scanSettingsBuilder,
    IScanArgumentsProvider scanArgumentsProvider,
    ICancellationTokenProvider cancellationTokenProvider,
    IFeatureFlagsProvider featureFlagsProvider,
    TemplateManager templateManager,
    SecureTemplateManager secureTemplateManager,
    ISandboxWaiter sandboxWaiter,
    ICommandExecutor commandExecutor,
    IFileSystem fileSystem) : ISandboxCreator
{
    private KubernetesTemplateManagerBase Manager =>
        featureFlagsProvider.GetFeatureFlags().ScaSecureSandbox ? secureTemplateManager : templateManager;

    /// <summary>Sets the scan up from the parameters (its arguments and the tenant's flags) and starts its sandbox.</summary>
    public async Task<string> CreateSandbox(SandboxParameters sandboxParameters)
    {
        scanSettingsBuilder.SetupScan(sandboxParameters.ScanArguments);
        cancellationTokenProvider.SetScanCancellationToken(sandboxParameters.ScanArguments.ScanTimeoutInSeconds);

        var templateFilePath = GetTemplateFilePath("sandbox");
        // The template quotes the value in single quotes, where YAML writes a quote as two.
        var parameters = JsonSerializer.Serialize(sandboxParameters).Replace("'", "''");
        var resourceName = await Manager.CreateSandboxTemplate(sandboxParameters.ExecutionEnvironments,
            templateFilePath, parameters);
        return await Start(sandboxParameters.ExecutionEnvironments, templateFilePath, resourceName);
    }

    /// <summary>Empty when the package managers are part of the sandbox itself.</summary>
    public async Task<string> CreatePackageManagersSandbox(IEnumerable<ExecutionEnvironment> executionEnvironments)
    {
        var environments = executionEnvironments.ToList();
        var templateFilePath = GetTemplateFilePath("package-managers");
        var resourceName = await Manager.CreatePackageManagersTemplate(environments, templateFilePath);
        if (string.IsNullOrEmpty(resourceName))
        {
            return string.Empty;
        }

        ContainerInitializer.PackageManagersPodName = await Start(environments, templateFilePath, resourceName);
        return resourceName;
    }

    public async Task<string> GetSandboxEvents(string resourceName)
    {
        var result = await Run($"kubectl get events --all-namespaces --field-selector involvedObject.name={PathUtil.QuoteForShell(resourceName)}");
        return result.Success ? result.Output : throw new InvalidOperationException(result.Error);
    }

    private async Task<string> Start(IEnumerable<ExecutionEnvironment> executionEnvironments, string templateFilePath,
        string resourceName)
    {
        var result = await Run($"kubectl apply -f {PathUtil.QuoteForShell(templateFilePath)}");
        if (!result.Success)
        {
            throw new StartingSandboxException(result);
        }

        await sandboxWaiter.WaitForReadyState(executionEnvironments, resourceName);
        return resourceName;
    }

    private string GetTemplateFilePath(string name) => fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), "sandboxes",
        $"{name}-{scanArgumentsProvider.GetScanArguments().InternalExecutionId}.yaml");

    private Task<CommandResult> Run(string command) =>
        commandExecutor.ExecuteCommand(new CommandRequest("./", command, ExecutionEnvironment.Default) { Root = true });
}
