namespace Peldera.SourceResolver.PackageManagersDomain;

/// <summary>
/// The part of the resolver that produced a result or a dependency.
/// </summary>
public enum ResolvingModuleType
{
    DependencyResolver,
    Standard,
    AllModules,
    Application,
    GlobalConfig,
    Maven,
    MavenDependencyTree,
    NodeModule,
    TypeScript
}
