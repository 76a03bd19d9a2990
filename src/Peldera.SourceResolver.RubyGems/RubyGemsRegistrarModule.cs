/*
 * Autofac module that registers each type in the anchor's assembly and namespace under its
 * interfaces, one instance per resolve, and also registers the dependency resolver as an
 * IDependencyResolver named after its class.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.RubyGems;

public sealed class RubyGemsRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder
            .RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
            .InNamespace(typeof(IAssemblyAnchor).Namespace!)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<RubyGemsDependencyResolver>()
            .Named<IDependencyResolver>(nameof(RubyGemsDependencyResolver));
    }
}
