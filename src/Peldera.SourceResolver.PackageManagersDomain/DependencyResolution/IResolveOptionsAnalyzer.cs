using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

/// <summary>
/// Provide configurations to be used in resolution phase.
/// </summary>
public interface IResolveOptionsAnalyzer
{
    /// <summary>
    /// Return true if analyzer don't use package manager analysis.
    /// </summary>
    bool IsQuickAnalyzer { get; }

    /// <summary>
    /// Generate configurations to be used in resolution phase.
    /// </summary>
    Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths,
        string baseDirectory);
}
