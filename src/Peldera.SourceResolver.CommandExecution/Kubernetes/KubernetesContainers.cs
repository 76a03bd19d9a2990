using Autofac;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain;

namespace Peldera.SourceResolver.CommandExecution.Kubernetes;

/// <summary>
/// A Kubernetes container name only has to be unique in its pod, which already belongs to the release and the
/// execution, so it is the environment's name as a DNS label, for example "maven" or "gradlejdk17".
/// </summary>
public sealed class KubernetesContainerNameFactory : IContainerNameFactory
{
    public string GetContainerName(ExecutionEnvironment executionEnvironment, string releaseName, string internalExecutionId) =>
        executionEnvironment.Env.ToLowerInvariant();
}

/// <summary>
/// Runs the command in a container of the given pod or job/name through its shell:
/// kubectl exec -n namespace job/name -c container -- sh -c 'command'. An empty namespace is left out, so the
/// current one is used.
/// </summary>
public sealed class KubernetesContainerCommandsFactory : IContainerCommandsFactory
{
    public string CreateExecuteCommand(string packageManagersNamespace, string jobName, string containerName, string command) =>
        "kubectl exec " + (string.IsNullOrWhiteSpace(packageManagersNamespace) ? string.Empty : $"-n {packageManagersNamespace} ") +
        $"{jobName} -c {containerName} -- sh -c {PathUtil.QuoteForShell(command)}";
}

public sealed class KubernetesRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<KubernetesContainerNameFactory>().As<IContainerNameFactory>().SingleInstance();
        builder.RegisterType<KubernetesContainerCommandsFactory>().As<IContainerCommandsFactory>().SingleInstance();
    }
}
