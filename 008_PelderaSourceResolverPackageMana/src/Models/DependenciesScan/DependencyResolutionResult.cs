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
    public IEnumerable<ResolvedDependencyV2> Dependencies { get; set; } = [];
}

/// <summary>
/// A package named in a manifest (name and version).
/// </summary>
public sealed class Package
{
    public string Name { get; set; }
    public string Version { get; set; }
}

/// <summary>
/// A node of the dependency tree with its children.
/// </summary>
public sealed class DependencyNode
{
    public ResolvedDependencyV2 Dependency { get; set; }
    public List<Guid> Children { get; } = new();
}
