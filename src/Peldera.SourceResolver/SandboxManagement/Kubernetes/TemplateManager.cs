/*
 * Writes one Kubernetes manifest for a standard scan, with the package-manager containers inserted
 * into the sandbox template itself. When CodeArtifact is enabled and at least one execution
 * environment supports it, an authorization token is fetched and emitted as a Secret document.
 * Each supporting container then receives environment variables that read the token from that
 * Secret. A failed token fetch only logs a warning and drops CodeArtifact for the whole manifest.
 * The shared volume is a pod-scoped emptyDir named after the execution id, and tolerations plus a
 * required node affinity restrict scheduling to nodes marked service=sca-source-resolver.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.SandboxManagement.CodeArtifact;
using System.IO.Abstractions;
using System.Text;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.SandboxManagement.Kubernetes;

public sealed class TemplateManager(
    ISourceResolverConfiguration sourceResolverConfiguration,
    IExecutionEnvironmentDataProvider executionEnvironmentDataProvider,
    ICancellationTokenProvider cancellationTokenProvider,
    IEnvironmentConfiguration environmentConfiguration,
    IKubernetesConfiguration kubernetesConfiguration,
    IContainerConfig containerConfig,
    IContainerNameFactory containerNameFactory,
    ICodeArtifactTokenProvider codeArtifactTokenProvider,
    IScanArgumentsProvider scanArgumentsProvider,
    IFileSystem fileSystem,
    IExtendedLogger logger)
    : KubernetesTemplateManagerBase(sourceResolverConfiguration, executionEnvironmentDataProvider, cancellationTokenProvider,
        environmentConfiguration, kubernetesConfiguration, containerConfig, containerNameFactory, scanArgumentsProvider, fileSystem, logger)
{
    private readonly ICodeArtifactTokenProvider _codeArtifactTokenProvider = codeArtifactTokenProvider;

    /// <summary>
    /// Any read throws, because this manager writes no separate package-managers manifest to name.
    /// </summary>
    public override string PackageManagersContainerName =>
        throw new NotImplementedException("Package managers are included in the main sandbox template");

    public override bool SecureSandbox => false;


    protected override string PackageManagersSectionFailureMessage => "Failed to create package managers template.";

    /// <summary>
    /// Steps run in a fixed order. CodeArtifact is resolved first so that the Secret section and
    /// every container's variables agree. Then the package managers, environment variables,
    /// identifiers, volume, scheduling and certificate sections are filled, and the pod name is
    /// returned after the file is written.
    /// </summary>
    public override async Task<string> CreateSandboxTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments,
        string templateFilePath,
        string parameters)
    {
        try
        {
            var sandboxTemplate = await ReadTemplateAsync("Resources.sandboxTemplate.yaml");
            // False when the setting is off, when no environment supports CodeArtifact, or when
            // the sequence is empty, since Any returns false for no elements.
            var useCodeArtifact = SourceResolverConfiguration.UseCodeArtifact &&
                                  executionEnvironments.Any(env => env.SupportsCodeArtifact);
            var codeArtifactSecretName = string.Empty;
            var codeArtifactSecretSection = string.Empty;

            if (useCodeArtifact)
            {
                codeArtifactSecretName =
                    CodeArtifactSecret.GetSecretName(ContainerInitializer.ReleaseName,
                        ScanArguments.InternalExecutionId);
                // On any failure all three values are reset together, so the manifest gets no
                // Secret and supporting containers get UseCodeArtifact "false" with no token
                // reference; the scan carries on without CodeArtifact.
                try
                {
                    codeArtifactSecretSection = await CreateCodeArtifactSecretSection(codeArtifactSecretName);
                    Logger.Info(
                        $"Using CodeArtifact (domain '{SourceResolverConfiguration.CodeArtifactDomain}', repository '{SourceResolverConfiguration.CodeArtifactRepository}').");
                }
                catch (Exception exception)
                {
                    Logger.Warning("CodeArtifact authentication failed. Continuing without CodeArtifact.", exception);
                    useCodeArtifact = false;
                    codeArtifactSecretName = string.Empty;
                    codeArtifactSecretSection = string.Empty;
                }
            }

            sandboxTemplate = sandboxTemplate.Replace("{CodeArtifactSecret}", codeArtifactSecretSection);

            // The lambda reads useCodeArtifact and codeArtifactSecretName after the fallback
            // above, so each container reflects the final decision.
            var packageManagersSection =
                await CreatePackageManagersSection(executionEnvironments,
                    env => CreatePackageManagerContainer(env,
                        CreateCodeArtifactEnvironmentVariables(env, useCodeArtifact, codeArtifactSecretName)));
            sandboxTemplate = sandboxTemplate.Replace("{PackageManagers}", packageManagersSection);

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
                .Replace("{ServiceAccountName}", ContainerInitializer.ServiceAccountName);

            // For execution id "42" the volume is "scan-42". An emptyDir lives only as long as the
            // pod, unlike the persistent claim used by SecureTemplateManager.
            var sharedVolumeName = "scan-" + ScanArguments.InternalExecutionId;
            sandboxTemplate = sandboxTemplate.Replace("{SharedVolumes}", CreateEmptyDirSharedVolumes(sharedVolumeName));
            sandboxTemplate = sandboxTemplate.Replace("{SharedVolumeName}", sharedVolumeName);
            sandboxTemplate = sandboxTemplate.Replace("{NodeScheduling}", CreateNodeScheduling());
            sandboxTemplate = sandboxTemplate.Replace("{CertManager}", CreateCertManagerVolumeSection());

            FileSystem.FileInfo.New(templateFilePath).Directory?.Create();

            // No debug log of the manifest is written here; when CodeArtifact is in use, the text
            // includes the token in the Secret's stringData.
            await FileSystem.File.WriteAllTextAsync(templateFilePath, sandboxTemplate,
                ScanCancellationToken.ScanCombinedCancellationToken);

            return podName;
        }
        catch (Exception exception)
        {
            Logger.Error("Failed to create sandbox template.", exception);
            throw;
        }
    }

    /// <summary>
    /// Produces "- name: scan-42" followed by "emptyDir: {}" indented 10. The trailing line break
    /// is trimmed so the template's own line ending follows the placeholder.
    /// </summary>
    private string CreateEmptyDirSharedVolumes(string volumeName)
    {
        var volumes = new StringBuilder();
        volumes.AppendIndentString("- name: " + volumeName);
        volumes.AppendIndentString("emptyDir: {}", 10);
        return volumes.ToString().TrimEnd();
    }

    /// <summary>
    /// Any exception from the token provider propagates to CreateSandboxTemplate, which turns it
    /// into the no-CodeArtifact fallback. The result is a standalone Secret document framed by
    /// "---" separators, so it can sit beside the pod document in the same file. stringData lets
    /// the token be written as plain text, and the key name CodeArtifactToken must match the
    /// secretKeyRef in AppendCodeArtifactEnvironmentVariables.
    /// </summary>
    private async Task<string> CreateCodeArtifactSecretSection(string secretName)
    {
        var token = await _codeArtifactTokenProvider.GetAuthorizationTokenAsync(ScanCancellationToken
            .ScanCombinedCancellationToken);
        var secretSection = new StringBuilder();
        secretSection.AppendIndentString("---");
        secretSection.AppendIndentString("apiVersion: v1");
        secretSection.AppendIndentString("kind: Secret");
        secretSection.AppendIndentString("metadata:");
        secretSection.AppendIndentString("namespace: " + ContainerInitializer.Namespace, 2);
        secretSection.AppendIndentString("name: " + secretName, 2);
        secretSection.AppendIndentString("labels:", 2);
        secretSection.AppendIndentString("internalExecutionId: " + ScanArguments.InternalExecutionId, 4);
        secretSection.AppendIndentString("type: Opaque");
        secretSection.AppendIndentString("stringData:");
        secretSection.AppendIndentString("CodeArtifactToken: \"" + token + "\"", 2);
        secretSection.AppendIndentString("---");
        return secretSection.ToString();
    }

    /// <summary>
    /// Environments without CodeArtifact support get no variables at all. Supporting ones always
    /// get UseCodeArtifact, whose value is the lower-cased bool text (True becomes "true"), and get
    /// the remaining settings only when it is true.
    /// </summary>
    private string CreateCodeArtifactEnvironmentVariables(ExecutionEnvironment executionEnvironment,
        bool useCodeArtifact, string secretName)
    {
        if (!executionEnvironment.SupportsCodeArtifact)
        {
            return string.Empty;
        }

        var environmentVariables = new StringBuilder();
        environmentVariables.AppendIndentString("- name: UseCodeArtifact");
        environmentVariables.AppendIndentString("value: \"" + useCodeArtifact.ToString().ToLowerInvariant() + "\"", 6);

        if (useCodeArtifact)
        {
            AppendCodeArtifactEnvironmentVariables(environmentVariables, secretName);
        }

        return environmentVariables.ToString();
    }

    /// <summary>
    /// Six settings are written as quoted literal values so YAML reads them as strings. The token
    /// is referenced through secretKeyRef by secret name and key, so it never appears in the
    /// container spec itself.
    /// </summary>
    private void AppendCodeArtifactEnvironmentVariables(StringBuilder environmentVariables, string secretName)
    {
        environmentVariables.AppendIndentString("- name: CodeArtifactDomain", 4);
        environmentVariables.AppendIndentString("value: \"" + SourceResolverConfiguration.CodeArtifactDomain + "\"", 6);
        environmentVariables.AppendIndentString("- name: CodeArtifactAccount", 4);
        environmentVariables.AppendIndentString("value: \"" + SourceResolverConfiguration.CodeArtifactAccount + "\"", 6);
        environmentVariables.AppendIndentString("- name: CodeArtifactFormat", 4);
        environmentVariables.AppendIndentString("value: \"" + SourceResolverConfiguration.CodeArtifactFormat + "\"", 6);
        environmentVariables.AppendIndentString("- name: CodeArtifactRepository", 4);
        environmentVariables.AppendIndentString("value: \"" + SourceResolverConfiguration.CodeArtifactRepository + "\"", 6);
        environmentVariables.AppendIndentString("- name: CodeArtifactHost", 4);
        environmentVariables.AppendIndentString("value: \"" + SourceResolverConfiguration.GetCodeArtifactHost() + "\"", 6);
        environmentVariables.AppendIndentString("- name: CodeArtifactUrl", 4);
        environmentVariables.AppendIndentString("value: \"" + SourceResolverConfiguration.GetCodeArtifactRepositoryUrl() + "\"", 6);
        environmentVariables.AppendIndentString("- name: CodeArtifactToken", 4);
        environmentVariables.AppendIndentString("valueFrom:", 6);
        environmentVariables.AppendIndentString("secretKeyRef:", 8);
        environmentVariables.AppendIndentString("name: " + secretName, 10);
        environmentVariables.AppendIndentString("key: CodeArtifactToken", 10);
    }

    /// <summary>
    /// The toleration lets the pod run on nodes tainted service=sca-source-resolver with
    /// NoSchedule, and the required node affinity limits it to nodes labelled service in
    /// sca-source-resolver; the toleration alone would allow placement there but not force it.
    /// Indents are fixed numbers that must match where {NodeScheduling} sits in the template.
    /// </summary>
    private static string CreateNodeScheduling()
    {
        var nodeScheduling = new StringBuilder();
        nodeScheduling.AppendIndentString("tolerations:");
        nodeScheduling.AppendIndentString("- key: service", 8);
        nodeScheduling.AppendIndentString("value: \"sca-source-resolver\"", 10);
        nodeScheduling.AppendIndentString("operator: Equal", 10);
        nodeScheduling.AppendIndentString("effect: NoSchedule", 10);
        nodeScheduling.AppendIndentString("affinity:", 6);
        nodeScheduling.AppendIndentString("nodeAffinity:", 8);
        nodeScheduling.AppendIndentString("requiredDuringSchedulingIgnoredDuringExecution:", 10);
        nodeScheduling.AppendIndentString("nodeSelectorTerms:", 12);
        nodeScheduling.AppendIndentString("- matchExpressions:", 14);
        nodeScheduling.AppendIndentString("- key: \"service\"", 18);
        nodeScheduling.AppendIndentString("operator: In", 20);
        nodeScheduling.AppendIndentString("values:", 20);
        nodeScheduling.AppendIndentString("- \"sca-source-resolver\"", 22);
        return nodeScheduling.ToString().TrimEnd();
    }
}
