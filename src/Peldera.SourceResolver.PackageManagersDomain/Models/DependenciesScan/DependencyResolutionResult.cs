namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// The dependencies found in one package-manager file.
/// </summary>
public sealed class DependencyResolutionResult
{
    public string PackageManagerFile { get; set; }
    public DependencyResolverStatus DependencyResolverStatus { get; set; }
    public ResolvingModuleType ResolvingModuleType { get; set; }
    public string Message { get; set; }
    public IEnumerable<ResolvedDependencyV1> Dependencies { get; set; } = [];
    public MavenModuleInfo MavenModuleInfo { get; set; }
}

/// <summary>
/// A package named in a manifest (name and version).
/// </summary>
public class Package
{
    public virtual string Name { get; set; }
    public virtual string Version { get; set; }
}

/// <summary>
/// A node of the dependency tree with the node ids of its children.
/// </summary>
public sealed class DependencyNode
{
    public ResolvedDependencyV2 Dependency { get; set; }
    public List<Guid> Children { get; set; } = new();
}

/// <summary>
/// A Maven module of a multi-module project: its coordinates, its parent and its module paths.
/// </summary>
public sealed class MavenModuleInfo
{
    public string GroupId { get; set; }
    public string ArtifactId { get; set; }
    public string Version { get; set; }
    public string Parent { get; set; }
    public List<string> Modules { get; set; }
}
