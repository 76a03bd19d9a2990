/*
 * An Autofac module that registers every type of the pnpm namespace in this assembly under its
 * interfaces, with a new instance per resolve. The resolver is also registered under a name.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Pnpm;

public sealed class PnpmRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder
            .RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
            .InNamespace(typeof(IAssemblyAnchor).Namespace!)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // The name is the same string PnpmResolveOptions gives its base, which ties those options
        // to this resolver.
        builder.RegisterType<PnpmDependencyResolver>()
            .Named<IDependencyResolver>(nameof(PnpmDependencyResolver));
    }
}
