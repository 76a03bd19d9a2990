/*
 * Shared parts of the Kubernetes manifest writers: embedded template reading, the package-manager
 * container entries and the small YAML sections both managers insert. Each section's first line is
 * written without indent (the template's placeholder sets its column); later lines carry the
 * absolute indent of a Job pod spec (pod-spec fields at 6, list items at 8, container fields at 10).
 */
using System.IO.Abstractions;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.SandboxManagement.Kubernetes;

public abstract class KubernetesTemplateManagerBase(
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
{
    private const string CertManagerVolumeName = "cert-manager";

    protected ISourceResolverConfiguration SourceResolverConfiguration { get; } = sourceResolverConfiguration;
    protected IKubernetesConfiguration KubernetesConfiguration { get; } = kubernetesConfiguration;
    protected IContainerConfig ContainerConfig { get; } = containerConfig;
    protected IFileSystem FileSystem { get; } = fileSystem;
    protected IExtendedLogger Logger { get; } = logger;
    protected IScanArguments ScanArguments => scanArgumentsProvider.GetScanArguments();
    protected CancellationTokenContext ScanCancellationToken => cancellationTokenProvider.GetScanCancellationToken();
    protected string MainContainerName => "sandbox";

    /// <summary>An imagePullSecrets section, or empty text when no secret is configured.</summary>
    protected string ImagePullSecrets => string.IsNullOrWhiteSpace(KubernetesConfiguration.ImagePullSecretName)
        ? string.Empty
        : new StringBuilder().AppendIndentString("imagePullSecrets:")
            .AppendIndentString("- name: " + KubernetesConfiguration.ImagePullSecretName, 8).ToString().TrimEnd();

    public abstract string PackageManagersContainerName { get; }
    public abstract bool SecureSandbox { get; }
    protected virtual string PackageManagersSectionFailureMessage => "Failed to create package managers section.";

    public abstract Task<string> CreateSandboxTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments,
        string templateFilePath, string parameters);

    /// <summary>By default the package managers live in the sandbox manifest, so nothing is written.</summary>
    public virtual Task<string> CreatePackageManagersTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments,
        string templateFilePath) => Task.FromResult(string.Empty);

    protected virtual (string requests, string limits) ResourceRequests(ExecutionEnvironment executionEnvironment) =>
        (executionEnvironment.GetMemoryRequest(), executionEnvironment.GetMemoryLimit());

    protected int ScanTimeout() => ScanArguments.ScanTimeoutInSeconds;

    /// <summary>
    /// Reads an embedded resource whose manifest name ends with the given name (for example
    /// "Resources.sandboxTemplate.yaml"). A missing resource gives empty text.
    /// </summary>
    protected static async Task<string> ReadTemplateAsync(string resourceName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        var fullName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith("." + resourceName));
        if (fullName == null)
        {
            return string.Empty;
        }

        await using var stream = assembly.GetManifestResourceStream(fullName)!;
        using var reader = new StreamReader(stream);
        return await reader.ReadToEndAsync();
    }

    /// <summary>Container env entries copying the configured variables that are set in this process.</summary>
    protected string CreateEnvironmentVariablesSection()
    {
        var section = new StringBuilder();
        var names = environmentConfiguration.SandboxEnvironmentVariables?
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? [];
        foreach (var name in names)
        {
            var value = Environment.GetEnvironmentVariable(name);
            if (value == null)
            {
                continue;
            }

            section.AppendIndentString("- name: " + name, section.Length == 0 ? 0 : 10);
            section.AppendIndentString("value: " + JsonSerializer.Serialize(value), 12);
        }

        return section.ToString().TrimEnd();
    }

    /// <summary>
    /// A volumes entry for the cert-manager trust bundle, or empty text when it is disabled; its OpenSSL and Java
    /// keys appear as files under their certificate names, which the package-manager containers mount.
    /// </summary>
    protected string CreateCertManagerVolumeSection()
    {
        if (!ContainerConfig.CertManagerEnabled)
        {
            return string.Empty;
        }

        var section = new StringBuilder();
        section.AppendIndentString("- name: " + CertManagerVolumeName);
        section.AppendIndentString("configMap:", 10);
        section.AppendIndentString("name: " + ContainerConfig.CertManagerConfigMapName, 12);
        section.AppendIndentString("items:", 12);
        section.AppendIndentString("- key: " + ContainerConfig.CertManagerOpenSslKeyName, 12);
        section.AppendIndentString("path: " + ContainerConfig.CertManagerOpenSslCertName, 14);
        section.AppendIndentString("- key: " + ContainerConfig.CertManagerJavaKeyName, 12);
        section.AppendIndentString("path: " + ContainerConfig.CertManagerJavaCertName, 14);
        return section.ToString().TrimEnd();
    }

    /// <summary>Joins one container entry per environment that has a package-manager image.</summary>
    protected Task<string> CreatePackageManagersSection(IEnumerable<ExecutionEnvironment> executionEnvironments,
        Func<ExecutionEnvironment, string> createContainer)
    {
        try
        {
            var containers = executionEnvironments
                .Where(env => !string.IsNullOrWhiteSpace(executionEnvironmentDataProvider.GetPackageManagerImage(env)))
                .Select(createContainer);
            return Task.FromResult(string.Join("\n" + new string(' ', 8), containers).TrimEnd());
        }
        catch (Exception exception)
        {
            Logger.Error(PackageManagersSectionFailureMessage, exception);
            throw;
        }
    }

    /// <summary>
    /// One container entry that idles until the scan times out, with the shared volume mounted at
    /// /tmp/scans and the scan's code folder as working directory. additionalEnvironmentVariables
    /// is an env list whose first item starts at indent 4 and the rest at their own relative indent.
    /// </summary>
    protected string CreatePackageManagerContainer(ExecutionEnvironment executionEnvironment,
        string additionalEnvironmentVariables)
    {
        var (requests, limits) = ResourceRequests(executionEnvironment);
        var container = new StringBuilder();
        container.AppendIndentString("- name: " + containerNameFactory.GetContainerName(executionEnvironment,
            ContainerInitializer.ReleaseName, ScanArguments.InternalExecutionId));
        container.AppendIndentString("image: " + executionEnvironmentDataProvider.GetPackageManagerImage(executionEnvironment), 10);
        container.AppendIndentString("command: [\"sleep\", \"" + ScanTimeout() + "\"]", 10);
        container.AppendIndentString("workingDir: /tmp/scans/" + ScanArguments.InternalExecutionId + "/code", 10);
        container.AppendIndentString("resources:", 10);
        container.AppendIndentString("requests:", 12);
        container.AppendIndentString("memory: \"" + requests + "\"", 14);
        container.AppendIndentString("limits:", 12);
        container.AppendIndentString("memory: \"" + limits + "\"", 14);

        var lines = additionalEnvironmentVariables.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length > 0)
        {
            container.AppendIndentString("env:", 10);
            for (var i = 0; i < lines.Length; i++)
            {
                container.AppendIndentString(lines[i], (i == 0 ? 4 : 0) + 6);
            }
        }

        container.AppendIndentString("volumeMounts:", 10);
        container.AppendIndentString("- name: {SharedVolumeName}", 10);
        container.AppendIndentString("mountPath: /tmp/scans", 12);

        // The environment's CA bundle file from the cert-manager volume replaces the one its tools read.
        var certificate = executionEnvironmentDataProvider.GetCaCertificate(executionEnvironment);
        if (ContainerConfig.CertManagerEnabled && !string.IsNullOrEmpty(certificate?.MountPath))
        {
            container.AppendIndentString("- name: " + CertManagerVolumeName, 10);
            container.AppendIndentString("mountPath: " + certificate.MountPath.TrimEnd('/') + "/" + certificate.CertName, 12);
            container.AppendIndentString("subPath: " + certificate.CertName, 12);
            container.AppendIndentString("readOnly: true", 12);
        }

        return container.ToString().TrimEnd();
    }
}
