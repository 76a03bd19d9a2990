using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

/// <summary>
/// A service to hold any data that is related to the current dependency resolution process.
/// </summary>
public interface IDependencyResolutionService
{
    public void ResetDependencyResolution();

    /// <summary>
    /// Add a dependency to resolution.
    /// </summary>
    Guid AddDependency(ResolvedDependencyV2 dependency);
    void AddPotentialPrivatePackage(IEnumerable<Package>? potentialPrivateProd = null, IEnumerable<Package>? potentialPrivateDev = null);

    /// <summary>
    /// Add a child dependency for a parent dependency.
    /// </summary>
    /// <param name="parentDependency">Parent dependency.</param>
    /// <param name="childDependency">Child dependency.</param>
    void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency);

    /// <summary>
    /// Mark a child dependency as a development or production dependency ignoring previous scopes.
    /// </summary>
    /// <param name="childNode">A child node</param>
    /// <param name="markAsDev">is development dependency.</param>
    void SetDependencyIsDevelopmentStatus(ResolvedDependencyV2 childNode, bool markAsDev);

    bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency);
    DependencyResolverStatus GetDependencyResolverStatus();
    void SetPackageManagerFile(string packageManagerFile);
    void SetResolvingModuleType(ResolvingModuleType resolvingModuleType);

    /// <summary>
    /// Set the DependencyResolverStatus of execution.
    /// </summary>
    /// <param name="dependencyResolverStatus">The status</param>
    void SetDependencyResolverStatus(DependencyResolverStatus dependencyResolverStatus);

    /// <summary>
    /// Set a message that can be used to notify about an event that has occurred when executing dependency resolution.
    /// </summary>
    /// <param name="message">The discovered message</param>
    void SetMessage(string message);
    void SetMavenModuleInfo(MavenModuleInfo mavenModuleInfo);

    /// <summary>
    /// Mark the prod/dev dependency as a direct dependency
    /// </summary>
    /// <param name="isDirectDependency">Function to indicate if the package is a direct dependency</param>
    void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency);

    /// <summary>
    /// Return true if at least one dependency was found
    /// </summary>
    bool HasDependencies();

    /// <summary>
    /// Marks the end of the dependency resolution phase and returns all the dependencies that where included.
    /// </summary>
    /// <param name="dependencies">Dependencies Id's to include in final result</param>
    /// <param name="devDependencies">Dev Dependencies Id's to include in final result</param>
    /// <param name="useMavenModules">Whether or not to return info about the different maven modules detected</param>
    IEnumerable<DependencyResolutionResult> EndDependencyResolution(
        IEnumerable<ResolvedDependencyId>? dependencies = null, 
        IEnumerable<ResolvedDependencyId>? devDependencies = null, 
        bool useMavenModules = false);
}
