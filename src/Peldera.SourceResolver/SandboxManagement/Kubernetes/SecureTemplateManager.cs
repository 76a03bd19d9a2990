/*
 * Writes the Kubernetes manifests for a secure scan as two separate files. One is a sandbox pod
 * manifest with no package-manager containers. The other is a package-managers manifest whose
 * containers are built by the base class. Each method reads an embedded YAML template, replaces
 * its {Placeholder} tokens with values from configuration, the scan arguments and
 * ContainerInitializer, creates the target directory and writes the result. Both manifests declare
 * the same persistent volume claim, named by KubernetesConfiguration.SharedVolumeClaimName, and
 * both returned names join the release name, a fixed infix and the internal execution id.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using System.IO.Abstractions;
using System.Text;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.SandboxManagement.Kubernetes;

public sealed class SecureTemplateManager(
    ISourceResolverConfiguration sourceResolverConfiguration,
    IExecutionEnvironmentDataProvider executionEnvironmentDataProvider,
    ICancellationTokenProvider cancellationTokenProvider,
    IEnvironmentConfiguration environmentConfiguration,
    IKubernetesConfiguration kubernetesConfiguration,
    IContainerConfig containerConfig,
    IContainerNameFactory containerNameFactory,
    IScanArgumentsProvider scanArgumentsProvider,
    IFileSystem fileSystem,
    IExtendedLogger logger)
    : KubernetesTemplateManagerBase(sourceResolverConfiguration, executionEnvironmentDataProvider,
        cancellationTokenProvider, environmentConfiguration, kubernetesConfiguration, containerConfig,
        containerNameFactory, scanArgumentsProvider, fileSystem, logger)
{
    /// <summary>
    /// Also returned by CreatePackageManagersTemplate and written at {PackageManagersName}; for
    /// example, release name "rel-" and execution id "42" give "rel-pkg-mngrs-42".
    /// </summary>
    public override string PackageManagersContainerName =>
        ContainerInitializer.ReleaseName + "pkg-mngrs-" + ScanArguments.InternalExecutionId;

    public override bool SecureSandbox => true;

    /// <summary>
    /// Returns the pod name, for example "rel-sr-sbox-42", only after the manifest has been
    /// written; parameters is inserted verbatim at {SandboxParameters}. Any failure is logged and
    /// rethrown with its original stack.
    /// </summary>
    public override async Task<string> CreateSandboxTemplate(
        IEnumerable<ExecutionEnvironment> executionEnvironments,
        string templateFilePath,
        string parameters)
    {
        try
        {
            var sandboxTemplate = await ReadTemplateAsync("Resources.sandboxTemplate.yaml");

            // These placeholders are replaced with empty text because this class puts the package
            // managers in their own manifest and adds no secret or placement rules; a token left
            // unreplaced would stay in the YAML as literal text.
            sandboxTemplate = sandboxTemplate
                .Replace("{PackageManagers}", string.Empty)
                .Replace("{CodeArtifactSecret}", string.Empty)
                .Replace("{SharedVolumes}", CreateSharedVolumes())
                .Replace("{SharedVolumeName}", KubernetesConfiguration.SharedVolumeClaimName)
                .Replace("{NodeScheduling}", string.Empty);

            var environmentVariablesSection = CreateEnvironmentVariablesSection();
            sandboxTemplate = sandboxTemplate.Replace("{EnvironmentVariables}", environmentVariablesSection);

            var scanTimeoutInSeconds = ScanTimeout();
            var podName = ContainerInitializer.ReleaseName + "sr-sbox-" + ScanArguments.InternalExecutionId;
            sandboxTemplate = sandboxTemplate.Replace("{PodName}", podName)
                .Replace("{InternalExecutionId}", ScanArguments.InternalExecutionId)
                .Replace("{MainContainerName}", MainContainerName)
                .Replace("{ImagePullSecrets}", ImagePullSecrets)
                .Replace("{ScanTimeoutInSeconds}", scanTimeoutInSeconds.ToString())
                .Replace("{TerminationGracePeriodSeconds}",
                    SourceResolverConfiguration.SandboxShutdownDelayInSeconds.ToString())
                .Replace("{SandboxParameters}", parameters)
                .Replace("{Namespace}", ContainerInitializer.Namespace)
                .Replace("{ContainerImage}", ContainerInitializer.Image)
                .Replace("{ServiceAccount}", ContainerInitializer.ServiceAccount)
                .Replace("{ServiceAccountName}", ContainerInitializer.ServiceAccountName)
                .Replace("{CertManager}", CreateCertManagerVolumeSection());

            // WriteAllTextAsync needs the parent directory to exist. Create does nothing if it
            // already exists, and Directory is null for a root path, which skips creation.
            FileSystem.FileInfo.New(templateFilePath).Directory?.Create();

            Logger.Debug("Using secure sandbox template " + sandboxTemplate);

            await FileSystem.File.WriteAllTextAsync(templateFilePath, sandboxTemplate,
                ScanCancellationToken.ScanCombinedCancellationToken);

            return podName;
        }
        catch (Exception exception)
        {
            Logger.Error("Failed to create secure sandbox template.", exception);
            throw;
        }
    }

    /// <summary>
    /// Builds one container entry per execution environment, fills the template and writes it. The
    /// container name is returned only after a successful write, because the return sits after the
    /// try block and failures are rethrown.
    /// </summary>
    public override async Task<string> CreatePackageManagersTemplate(
        IEnumerable<ExecutionEnvironment> executionEnvironments, string templateFilePath)
    {
        try
        {
            var packageManagersTemplate =
                await ReadTemplateAsync("Resources.packageManagersTemplate.yaml");
            var timeout = ScanTimeout();

            // The second argument is extra environment-variable YAML for each container; it is
            // empty here, whereas TemplateManager passes the CodeArtifact settings.
            var packageManagersSection =
                await CreatePackageManagersSection(executionEnvironments,
                    env => CreatePackageManagerContainer(env, string.Empty));
            packageManagersTemplate =
                packageManagersTemplate.Replace("{PackageManagers}", packageManagersSection);
            packageManagersTemplate =
                packageManagersTemplate.Replace("{PackageManagersName}", PackageManagersContainerName);
            packageManagersTemplate =
                packageManagersTemplate.Replace("{SharedVolumes}", CreateSharedVolumes());
            packageManagersTemplate =
                packageManagersTemplate.Replace("{SharedVolumeName}", KubernetesConfiguration.SharedVolumeClaimName);
            packageManagersTemplate =
                packageManagersTemplate.Replace("{InternalExecutionId}", ScanArguments.InternalExecutionId);
            packageManagersTemplate =
                packageManagersTemplate.Replace("{ScanTimeoutInSeconds}", timeout.ToString());
            packageManagersTemplate =
                packageManagersTemplate.Replace("{TerminationGracePeriodSeconds}",
                    SourceResolverConfiguration.SandboxShutdownDelayInSeconds.ToString());
            // Package managers go to ContainerConfig.PackageManagersNamespace, which can differ
            // from the sandbox's ContainerInitializer.Namespace.
            packageManagersTemplate =
                packageManagersTemplate.Replace("{PackageManagersNamespace}",
                    ContainerConfig.PackageManagersNamespace);
            packageManagersTemplate =
                packageManagersTemplate.Replace("{ServiceAccount}", ContainerInitializer.ServiceAccount);
            packageManagersTemplate =
                packageManagersTemplate.Replace("{ServiceAccountName}", ContainerInitializer.ServiceAccountName);
            packageManagersTemplate =
                packageManagersTemplate.Replace("{ImagePullSecrets}", ImagePullSecrets);
            packageManagersTemplate =
                packageManagersTemplate.Replace("{CertManager}", CreateCertManagerVolumeSection());

            FileSystem.FileInfo.New(templateFilePath).Directory?.Create();

            Logger.Debug("Using secure package managers template " + packageManagersTemplate);

            await FileSystem.File.WriteAllTextAsync(templateFilePath, packageManagersTemplate,
                ScanCancellationToken.ScanCombinedCancellationToken);
        }
        catch (Exception exception)
        {
            Logger.Error("Failed to create secure package managers template.", exception);
            throw;
        }

        return PackageManagersContainerName;
    }

    /// <summary>
    /// Produces a volumes list entry that mounts the shared claim. For claim "shared" this is "-
    /// name: shared", then "persistentVolumeClaim:" indented 10 and "claimName: shared" indented
    /// 12, so the nested indents must line up with where {SharedVolumes} sits in the template. The
    /// trailing line break is trimmed so the template's own line ending follows.
    /// </summary>
    private string CreateSharedVolumes()
    {
        var volumes = new StringBuilder();
        volumes.AppendIndentString("- name: " + KubernetesConfiguration.SharedVolumeClaimName);
        volumes.AppendIndentString("persistentVolumeClaim:", 10);
        volumes.AppendIndentString("claimName: " + KubernetesConfiguration.SharedVolumeClaimName, 12);
        return volumes.ToString().TrimEnd();
    }

    /// <summary>
    /// Returns "0" for both requests and limits when ASPNETCORE_ENVIRONMENT is exactly
    /// "Development" (case-sensitive); an unset or different value falls through to the base
    /// class's amounts.
    /// </summary>
    protected override (string requests, string limits) ResourceRequests(ExecutionEnvironment executionEnvironment)
    {
        var aspNetCoreEnvironment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
        if (aspNetCoreEnvironment == "Development")
        {
            return ("0", "0");
        }

        return base.ResourceRequests(executionEnvironment);
    }
}
