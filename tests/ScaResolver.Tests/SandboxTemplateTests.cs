/*
 * Checks the Kubernetes YAML that TemplateManager writes for a sandbox. BuildContainer wires the
 * infrastructure, source-resolver and Docker modules around a given configuration, then sets scan
 * arguments with execution id "42" and a 600-second cancellation token. WriteSandbox has
 * TemplateManager write the template to a fresh temp file and parses each YAML document back as a
 * mapping. The three tests cover the plain job, the CodeArtifact secret through a proxied
 * configuration, and the CA files mounted when cert-manager is on.
 */
using System.Reflection;
using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.Docker;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.SandboxManagement.Kubernetes;
using ScaResolver.Configuration.SourceResolver;
using Xunit;
using YamlDotNet.RepresentationModel;

namespace ScaResolver.Tests;

public class SandboxTemplateTests
{
    /// <summary>The program's configuration with CodeArtifact switched on.</summary>
    public class CodeArtifactOn : DispatchProxy
    {
        /// <summary>
        /// The real configuration that receives every call other than the UseCodeArtifact getter.
        /// </summary>
        private static readonly ISourceResolverConfiguration Inner = new SourceResolverScaResolverConfiguration();

        /// <summary>
        /// DispatchProxy routes every interface member through Invoke, and property reads arrive as
        /// get_ methods. Only get_UseCodeArtifact is answered, with true.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == "get_UseCodeArtifact" ? true : targetMethod.Invoke(Inner, args);
    }

    /// <summary>
    /// Scan arguments and the token are set after Build because their providers come from the
    /// container. Execution id "42" becomes the -42 suffix on the names asserted below.
    /// </summary>
    private static IContainer BuildContainer(ISourceResolverConfiguration configuration)
    {
        var builder = new ContainerBuilder();
        builder.RegisterInstance<IExtendedLogger>(new ExtendedLogger(NullLogger.Instance));
        builder.RegisterInstance(configuration);
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<SourceResolverRegistrar>();
        builder.RegisterModule<DockerRegistrar>();
        builder.RegisterConfiguration<IContainerConfig>();
        builder.RegisterConfiguration<IPackageManagerImagesConfiguration>();
        builder.RegisterType<ExecutionEnvironmentDataProvider>().AsImplementedInterfaces();
        var container = builder.Build();
        // A timeout of 600 seconds matches the token's 600 seconds.
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments { InternalExecutionId = "42", ScanTimeoutInSeconds = 600 });
        container.Resolve<ICancellationTokenProvider>().SetScanCancellationToken(600);
        return container;
    }

    /// <summary>
    /// Each call writes into its own new temp directory, so calls never read each other's file. It
    /// returns the name CreateSandboxTemplate gives back and every document's root, cast to a
    /// mapping.
    /// </summary>
    private static async Task<(string Name, List<YamlMappingNode> Documents)> WriteSandbox(IContainer container,
        params ExecutionEnvironment[] executionEnvironments)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "sandbox.yaml");
        var name = await container.Resolve<TemplateManager>().CreateSandboxTemplate(executionEnvironments, path, "--scan");
        var yaml = new YamlStream();
        yaml.Load(new StringReader(await File.ReadAllTextAsync(path)));
        return (name, yaml.Documents.Select(document => (YamlMappingNode)document.RootNode).ToList());
    }

    /// <summary>
    /// Reads spec.template.spec.containers, the pod template inside a Job, in file order.
    /// </summary>
    private static List<YamlMappingNode> Containers(YamlMappingNode job) =>
        ((YamlSequenceNode)job["spec"]["template"]["spec"]["containers"]).Cast<YamlMappingNode>().ToList();

    [Fact]
    public async Task TemplateManagerWritesOneJobWithTheSandboxAndAPackageManagerContainerOnTheSharedVolume()
    {
        await using var container = BuildContainer(new SourceResolverScaResolverConfiguration());

        var (podName, documents) = await WriteSandbox(container, ExecutionEnvironment.Maven);

        // Single also asserts that no other document, such as a Secret, was written.
        var job = documents.Single();
        var pod = (YamlMappingNode)job["spec"]["template"]["spec"];
        var containers = Containers(job);
        Assert.Equal("sr-sbox-42", podName);
        Assert.Equal(podName, job["metadata"]["name"].ToString());
        // The sandbox container comes first and the Maven package manager second, named with the
        // execution id.
        Assert.Equal(["sandbox", "maven-42"], containers.Select(c => c["name"].ToString()));
        // Each container mounts scan-42 first, the pod's first volume, so both work on one shared
        // volume.
        Assert.All(containers, c => Assert.Equal("scan-42", c["volumeMounts"][0]["name"].ToString()));
        Assert.Equal("scan-42", pod["volumes"][0]["name"].ToString());
        Assert.Equal("sca-source-resolver", pod["tolerations"][0]["value"].ToString());
    }

    [Fact]
    public async Task TheCodeArtifactTokenGoesToASecretTheContainerReadsAndARefusedTokenLeavesCodeArtifactOut()
    {
        await using var container = BuildContainer(DispatchProxy.Create<ISourceResolverConfiguration, CodeArtifactOn>());

        // The same container writes twice, first with the token set and then with it cleared. This
        // shows that the token is read per write.
        Environment.SetEnvironmentVariable("CodeArtifactToken", "token-1");
        var (_, answered) = await WriteSandbox(container, ExecutionEnvironment.Maven);
        Environment.SetEnvironmentVariable("CodeArtifactToken", null);
        var (_, refused) = await WriteSandbox(container, ExecutionEnvironment.Maven);

        // With a token, the Secret comes first and the Job second.
        var secret = answered[0];
        // The container at index 1 is the package manager. Its env entries are keyed by name.
        var variables = ((YamlSequenceNode)Containers(answered[1])[1]["env"]).Cast<YamlMappingNode>()
            .ToDictionary(variable => variable["name"].ToString());
        Assert.Equal(("Secret", "token-1"), (secret["kind"].ToString(), secret["stringData"]["CodeArtifactToken"].ToString()));
        // The container's variable points at the Secret's own name, so the token value never
        // appears in the Job.
        Assert.Equal(secret["metadata"]["name"].ToString(), variables["CodeArtifactToken"]["valueFrom"]["secretKeyRef"]["name"].ToString());
        Assert.Equal("Job", refused.Single()["kind"].ToString());
        // Without a token only the Job is written, and the package manager's first env entry is
        // "false".
        Assert.Equal("false", Containers(refused[0])[1]["env"][0]["value"].ToString());
    }

    [Fact]
    public async Task WithCertManagerEachPackageManagerMountsItsEnvironmentsCaFileFromTheTrustBundle()
    {
        await using var container = BuildContainer(new SourceResolverScaResolverConfiguration());
        // Set on the resolved configuration before writing, so the template is built with
        // cert-manager on.
        container.Resolve<IContainerConfig>().CertManagerEnabled = true;

        var (_, documents) = await WriteSandbox(container, ExecutionEnvironment.Maven, ExecutionEnvironment.Npm7, ExecutionEnvironment.Composer);

        // The trust bundle is taken to be the pod's second volume.
        var volume = documents.Single()["spec"]["template"]["spec"]["volumes"][1];
        // Maps each configMap item's path to its key, so a mount's subPath can be traced back to a
        // bundle key.
        var files = ((YamlSequenceNode)volume["configMap"]["items"]).Cast<YamlMappingNode>()
            .ToDictionary(item => item["path"].ToString(), item => item["key"].ToString());
        // For each container, joins its mounts of that volume as "key at mountPath". A container
        // with no such mount gives an empty string.
        var mounts = Containers(documents.Single()).Select(c => string.Join(" ", ((YamlSequenceNode)c["volumeMounts"]).Cast<YamlMappingNode>()
            .Where(mount => mount["name"].ToString() == volume["name"].ToString())
            .Select(mount => files[mount["subPath"].ToString()] + " at " + mount["mountPath"])));
        // In container order: the sandbox mounts nothing, Maven gets bundle.jks as the Java
        // cacerts, Npm7 gets ca-certificates.crt, and Composer mounts nothing.
        Assert.Equal(["", "bundle.jks at /etc/ssl/certs/java/cacerts", "ca-certificates.crt at /etc/ssl/certs/ca-certificates.crt", ""], mounts);
    }
}
