using Autofac;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain;

namespace Peldera.SourceResolver.CommandExecution.Docker;

/// <summary>
/// Docker container names are shared by the whole host, so each carries the release and the execution id,
/// for example "rel-maven-42".
/// </summary>
public sealed class DockerContainerNameFactory : IContainerNameFactory
{
    public string GetContainerName(ExecutionEnvironment executionEnvironment, string releaseName, string internalExecutionId) =>
        $"{releaseName}{executionEnvironment.Env}-{internalExecutionId}".ToLowerInvariant();
}

/// <summary>Runs the command in the named container through its shell: docker exec name sh -c 'command'.</summary>
public sealed class DockerContainerCommandsFactory : IContainerCommandsFactory
{
    public string CreateExecuteCommand(string packageManagersNamespace, string jobName, string containerName, string command) =>
        $"docker exec {containerName} sh -c {PathUtil.QuoteForShell(command)}";
}

public sealed class DockerRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<DockerContainerNameFactory>().As<IContainerNameFactory>().SingleInstance();
        builder.RegisterType<DockerContainerCommandsFactory>().As<IContainerCommandsFactory>().SingleInstance();
    }
}
