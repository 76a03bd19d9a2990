/*
 * Registers every type in IAssemblyAnchor's namespace under all of its interfaces,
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
            .InNamespace(typeof(IAssemblyAnchor).Namespace!)
            .AsImplementedInterfaces()
            .InstancePerDependency();
        builder.RegisterType<MavenDependencyResolver>().Named<IDependencyResolver>("MavenDependencyResolver");
    }
}
