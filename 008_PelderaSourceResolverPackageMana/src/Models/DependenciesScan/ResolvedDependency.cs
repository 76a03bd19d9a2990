namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// Identity of a resolved dependency node.
/// </summary>
public readonly record struct ResolvedDependencyId(Guid Id);

/// <summary>
/// A dependency found by a resolver.
/// </summary>
public class ResolvedDependency
{
    public Guid NodeId { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
    public bool IsDirect { get; set; }
    public bool IsDevelopment { get; set; }
    public ResolvingModuleType ResolvingModuleType { get; set; }
    public ResolvedDependencyAdditionalData AdditionalData { get; set; }
    public bool IsPrivate { get; set; }
    public ResolvedDependencyId Id => new(NodeId);
}

/// <summary>
/// A dependency found by a resolver, as a node of the dependency tree.
/// </summary>
public sealed class ResolvedDependencyV2 : ResolvedDependency
{
    public bool IsOptional { get; set; }
    public bool IsBundled { get; set; }
    public bool IsSecondLevelTransitive { get; set; }
    public bool IsThirdLevelTransitive { get; set; }
    public IEnumerable<Guid> ChildDependenciesIds { get; set; }
    public IEnumerable<string> SourcesExclusionPaths { get; set; }
    public string ResolutionContext { get; set; }
    public bool IsStandardProcessed { get; set; }
    public bool IsResultProcessed { get; set; }

    public ResolvedDependencyV2(Guid nodeId, string name, string version, bool isDirect, bool isDevelopment,
        ResolvingModuleType resolvingModuleType, bool isOptional, bool isBundled, ResolvedDependencyAdditionalData additionalData,
        IEnumerable<Guid> childDependencies, string resolutionContext, bool isPrivate, bool isStandardProcessed, bool isResultProcessed)
        : this(nodeId, name, version, isDirect, isDevelopment, resolvingModuleType, false, false, additionalData, childDependencies, null)
    {
        IsOptional = isOptional;
        IsBundled = isBundled;
        ResolutionContext = resolutionContext;
        IsPrivate = isPrivate;
        IsStandardProcessed = isStandardProcessed;
        IsResultProcessed = isResultProcessed;
    }

    public ResolvedDependencyV2(Guid nodeId, string name, string version, bool isDirect, bool isDevelopment,
        ResolvingModuleType resolvingModuleType, bool isSecondLevelTransitive, bool isThirdLevelTransitive,
        ResolvedDependencyAdditionalData additionalData, IEnumerable<Guid> childDependenciesIds, IEnumerable<string> sourcesExclusionPaths)
    {
        NodeId = nodeId;
        Name = name;
        Version = version;
        IsDirect = isDirect;
        IsDevelopment = isDevelopment;
        ResolvingModuleType = resolvingModuleType;
        IsSecondLevelTransitive = isSecondLevelTransitive;
        IsThirdLevelTransitive = isThirdLevelTransitive;
        AdditionalData = additionalData;
        ChildDependenciesIds = childDependenciesIds;
        SourcesExclusionPaths = sourcesExclusionPaths;
    }
}
