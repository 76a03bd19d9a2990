using System.Reflection;
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.RubyGems;

public sealed class RubyGemsRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder
            .RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<RubyGemsDependencyResolver>()
            .Named<IDependencyResolver>(nameof(RubyGemsDependencyResolver));
    }
}
