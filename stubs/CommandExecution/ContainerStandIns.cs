// Stand-in for the Docker and Kubernetes command-execution packages: no container host runs here, so the
// container name is only composed and the package-manager command is handed back unchanged, to run as a local process.
using Autofac;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Docker
{
    public sealed class LocalContainerNameFactory : IContainerNameFactory
    {
        public string GetContainerName(ExecutionEnvironment executionEnvironment, string releaseName, string internalExecutionId) =>
            $"{releaseName}{executionEnvironment.Key}-{internalExecutionId}".ToLowerInvariant();
    }

    public sealed class LocalContainerCommandsFactory : IContainerCommandsFactory
    {
        public string CreateExecuteCommand(string packageManagersNamespace, string jobName, string containerName, string command) => command;
    }

    public sealed class DockerRegistrar : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LocalContainerNameFactory>().As<IContainerNameFactory>().SingleInstance();
            builder.RegisterType<LocalContainerCommandsFactory>().As<IContainerCommandsFactory>().SingleInstance();
        }
    }
}

namespace Peldera.SourceResolver.CommandExecution.Kubernetes
{
    public sealed class KubernetesRegistrar : Module
    {
        protected override void Load(ContainerBuilder builder) => builder.RegisterModule<Docker.DockerRegistrar>();
    }
}
