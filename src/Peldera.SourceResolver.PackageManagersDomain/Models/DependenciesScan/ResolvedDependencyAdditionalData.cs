namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// Extra package-manager data of a resolved dependency.
/// </summary>
public sealed class ResolvedDependencyAdditionalData
{
    public string? ResolvedUrl { get; set; }
    public string? GroupId { get; set; }
    public string? ArtifactId { get; set; }
}
