/*
 * ResolvedDependencyId pairs a name with a version and serves both as a dependency's identity and
 * as a reference to a child. ResolvedDependency keeps its Name and Version in Id, so setting Name
 * writes to Id.Name, and replacing Id changes what Name returns. ResolvedDependencyV1 adds child
 * references. ResolvedDependencyV2 adds a node id and tree flags. It has two constructors, and the
 * longer one delegates to the shorter one and then sets its extra flags.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// Name and version of a dependency; how a dependency names its children.
/// </summary>
public sealed class ResolvedDependencyId(string name, string version) : Package
{
    /// <summary>
    /// Leaves Name and Version null; this is the Id that ResolvedDependency starts with.
    /// </summary>
    public ResolvedDependencyId() : this(null, null)
    {
    }

    public override string Name { get; set; } = name;
    public override string Version { get; set; } = version;
}

/// <summary>
/// A dependency found by a resolver.
/// </summary>
public class ResolvedDependency
{
    /// <summary>
    /// Name and Version read through this object, so assigning null to Id makes them throw
    /// NullReferenceException.
    /// </summary>
    public ResolvedDependencyId Id { get; set; } = new();
    public string Name { get => Id.Name; set => Id.Name = value; }
    public string Version { get => Id.Version; set => Id.Version = value; }
    public bool IsDirect { get; set; }
    public bool IsDevelopment { get; set; }
    public ResolvingModuleType ResolvingModuleType { get; set; }
    public ResolvedDependencyAdditionalData AdditionalData { get; set; }
    public bool IsPrivate { get; set; }
    public bool IsProvidedDependency { get; set; }
}

/// <summary>
/// A dependency of the results with the ids of its children.
/// </summary>
public class ResolvedDependencyV1 : ResolvedDependency
{
    public List<ResolvedDependencyId> Children { get; set; } = [];
}

/// <summary>
/// A dependency found by a resolver, as a node of the dependency tree.
/// </summary>
public sealed class ResolvedDependencyV2 : ResolvedDependencyV1
{
    public Guid NodeId { get; set; }
    public bool IsOptional { get; set; }
    public bool IsBundled { get; set; }
    public bool IsSecondLevelTransitive { get; set; }
    public bool IsThirdLevelTransitive { get; set; }
    public IEnumerable<string> SourcesExclusionPaths { get; set; }
    public string ResolutionContext { get; set; }
    public bool IsStandardProcessed { get; set; }
    public bool IsResultProcessed { get; set; }

    /// <summary>
    /// Delegates with both transitive-level flags false and no exclusion paths, then sets the flags
    /// that the shorter constructor does not take.
    /// </summary>
    public ResolvedDependencyV2(Guid nodeId, string name, string version, bool isDirect, bool isDevelopment,
        ResolvingModuleType resolvingModuleType, bool isOptional, bool isBundled, ResolvedDependencyAdditionalData additionalData,
        IEnumerable<ResolvedDependencyId> childDependencies, string resolutionContext, bool isPrivate, bool isStandardProcessed, bool isProvidedDependency = false,
        bool isResultProcessed = false)
        : this(nodeId, name, version, isDirect, isDevelopment, resolvingModuleType, false, false, additionalData, childDependencies, null)
    {
        IsOptional = isOptional;
        IsBundled = isBundled;
        ResolutionContext = resolutionContext;
        IsPrivate = isPrivate;
        IsStandardProcessed = isStandardProcessed;
        IsProvidedDependency = isProvidedDependency;
        IsResultProcessed = isResultProcessed;
    }

    public ResolvedDependencyV2(Guid nodeId, string name, string version, bool isDirect, bool isDevelopment,
        ResolvingModuleType resolvingModuleType, bool isSecondLevelTransitive, bool isThirdLevelTransitive,
        ResolvedDependencyAdditionalData additionalData, IEnumerable<ResolvedDependencyId> childDependenciesIds, IEnumerable<string> sourcesExclusionPaths)
    {
        NodeId = nodeId;
        Id = new ResolvedDependencyId(name, version);
        IsDirect = isDirect;
        IsDevelopment = isDevelopment;
        ResolvingModuleType = resolvingModuleType;
        IsSecondLevelTransitive = isSecondLevelTransitive;
        IsThirdLevelTransitive = isThirdLevelTransitive;
        // Null additional data becomes an empty object, so after either constructor AdditionalData
        // is not null.
        AdditionalData = additionalData ?? new ResolvedDependencyAdditionalData();
        // Copies the child ids into a new list; null gives an empty list.
        Children = childDependenciesIds?.ToList() ?? [];
        // Kept exactly as passed, so this may be null; the longer constructor always passes null.
        SourcesExclusionPaths = sourcesExclusionPaths;
    }
}
