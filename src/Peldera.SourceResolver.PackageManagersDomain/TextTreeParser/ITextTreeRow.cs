using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

/// <summary>
/// Text tree row that contains dependency metadata
/// </summary>
public interface ITextTreeRow
{
    /// <summary>
    /// If some bad smell was detected in the row dependency. Ignore the dependency.
    /// </summary>
    bool ShouldBeIgnored { get; set; }

    /// <summary>
    /// Dependency location in the text tree
    /// </summary>
    int Hierarchy { get; set; }

    /// <summary>
    /// Build The resolved dependency
    /// </summary>
    /// <param name="isDirect">If it's a direct dependency.</param>
    /// <returns>Dependency metadata</returns>
    ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect);
}
