/*
 * Autofac module that wires up command execution. It registers the local executors,
 * ContainerCommandExecutor as a decorator over ICommandExecutor, and the image data provider with
 * its configuration. Based on a container setting read from environment variables, it also adds
 * either the Kubernetes or the Docker registrations, plus the ContainerInitializer that runs at
 * startup.
 */
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.Docker;
using Peldera.SourceResolver.CommandExecution.Kubernetes;
using Peldera.SourceResolver.CommandExecution.Local;
using Autofac;

namespace Peldera.SourceResolver.CommandExecution.Container;

public sealed class ContainersCommandExecutorRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<LocalCommandExecutorRegistrar>();

        // Every resolved ICommandExecutor is wrapped in ContainerCommandExecutor, including the
        // one ContainerInitializer receives.
        builder.RegisterDecorator<ContainerCommandExecutor, ICommandExecutor>();

        builder
            .RegisterType<ExecutionEnvironmentDataProvider>()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterConfiguration<IPackageManagerImagesConfiguration>();

        RegisterCommandFactories(builder);
    }

    private static void RegisterCommandFactories(ContainerBuilder builder)
    {
        // The config is read here during registration, not at resolve time, because the choice
        // between the Kubernetes and Docker modules has to be made now. The same instance is then
        // registered for injection.
        var containerConfig = ConfigurationProvider.LoadFromEnvironmentVariables<IContainerConfig>();

        builder
            .RegisterInstance(containerConfig)
            .AsImplementedInterfaces();

        if (containerConfig.IsKubernetes)
        {
            builder.RegisterModule<KubernetesRegistrar>();
        }
        else
        {
            builder.RegisterModule<DockerRegistrar>();
        }

        builder
            .RegisterType<ContainerInitializer>()
            .AsImplementedInterfaces()
            .SingleInstance();
    }
}
