/*
 * Registers Yarn's services with Autofac: each type in IAssemblyAnchor's namespace under all its
 * interfaces, with a new instance per resolve.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Yarn;

public sealed class YarnRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder
            .RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
            .InNamespace(typeof(IAssemblyAnchor).Namespace!)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // This name must equal the ResolverName that YarnResolveOptions passes, since
        // DependencyResolvingService looks resolvers up by that name.
        builder.RegisterType<YarnDependencyResolver>()
            .Named<IDependencyResolver>(nameof(YarnDependencyResolver));
    }
}
