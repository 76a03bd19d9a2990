/*
 * Registers every type in the assembly containing IAssemblyAnchor under all of its interfaces,
 * with a new instance for each resolve. It also registers MavenDependencyResolver as
 * IDependencyResolver under the name "MavenDependencyResolver".
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Maven;

[ExcludeFromCodeCoverage]
public sealed class MavenRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();
        builder.RegisterType<MavenDependencyResolver>().Named<IDependencyResolver>("MavenDependencyResolver");
    }
}
