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
    [Fact]
    public async Task TemplateManagerWritesOneJobWithTheSandboxAndAPackageManagerContainerOnTheSharedVolume()
    {
        var builder = new ContainerBuilder();
        builder.RegisterInstance<IExtendedLogger>(new ExtendedLogger(NullLogger.Instance));
        builder.RegisterInstance<ISourceResolverConfiguration>(new SourceResolverScaResolverConfiguration());
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<SourceResolverRegistrar>();
        builder.RegisterModule<DockerRegistrar>();
        builder.RegisterConfiguration<IContainerConfig>();
        builder.RegisterConfiguration<IPackageManagerImagesConfiguration>();
        builder.RegisterType<ExecutionEnvironmentDataProvider>().AsImplementedInterfaces();
        await using var container = builder.Build();
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments { InternalExecutionId = "42", ScanTimeoutInSeconds = 600 });
        container.Resolve<ICancellationTokenProvider>().SetScanCancellationToken(600);
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "sandbox.yaml");

        var podName = await container.Resolve<TemplateManager>().CreateSandboxTemplate([ExecutionEnvironment.Maven], path, "--scan");

        var yaml = new YamlStream();
        yaml.Load(new StringReader(await File.ReadAllTextAsync(path)));
        var job = (YamlMappingNode)yaml.Documents.Single().RootNode;
        var pod = (YamlMappingNode)job["spec"]["template"]["spec"];
        var containers = ((YamlSequenceNode)pod["containers"]).Cast<YamlMappingNode>().ToList();
        Assert.Equal("sr-sbox-42", podName);
        Assert.Equal(podName, job["metadata"]["name"].ToString());
        Assert.Equal(["sandbox", "maven-42"], containers.Select(c => c["name"].ToString()));
        Assert.All(containers, c => Assert.Equal("scan-42", c["volumeMounts"][0]["name"].ToString()));
        Assert.Equal("scan-42", pod["volumes"][0]["name"].ToString());
        Assert.Equal("sca-source-resolver", pod["tolerations"][0]["value"].ToString());
    }
}
