/*
 * Drives one manifest's resolution as a sequence: ResetDependencyResolution, then setters and tree
 * calls, then EndDependencyResolution to build the result. End does not clear anything, so a
 * resolver that reuses the instance calls Reset first. Tree operations go straight to the node
 * manager. Potential private packages are held apart and only become dependencies when the result
 * is built.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder.PrivatePackage;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder.Builder;

/// <summary>
/// Gathers what one resolver finds for one manifest file: the tree (kept by the node manager), the
/// status, message and module data; potential private packages are reported as private direct dependencies.
/// </summary>
public sealed class DependencyResolutionService(IDependencyNodeManager dependencyNodeManager) : IDependencyResolutionService
{
    /// <summary>
    /// These fields live from one Reset to the next and are read only by EndDependencyResolution.
    /// </summary>
    private PotentialPrivatePackages _potentialPrivatePackages = new();
    private string _packageManagerFile;
    private ResolvingModuleType _resolvingModuleType;
    private DependencyResolverStatus _dependencyResolverStatus;
    private string _message;
    private MavenModuleInfo _mavenModuleInfo;

    public void ResetDependencyResolution()
    {
        // Clearing the node manager here keeps the tree and these fields reset together.
        dependencyNodeManager.CleanData();
        _potentialPrivatePackages = new PotentialPrivatePackages();
        (_packageManagerFile, _resolvingModuleType, _dependencyResolverStatus, _message, _mavenModuleInfo) = (null, default, default, null, null);
    }

    public Guid AddDependency(ResolvedDependencyV2 dependency) => dependencyNodeManager.AddNode(dependency);

    public void AddPotentialPrivatePackage(IEnumerable<Package> potentialPrivateProd = null, IEnumerable<Package> potentialPrivateDev = null)
    {
        // A null argument adds nothing, so callers may pass only one of the two lists.
        _potentialPrivatePackages.Production.AddRange(potentialPrivateProd ?? []);
        _potentialPrivatePackages.Development.AddRange(potentialPrivateDev ?? []);
    }

    public void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency) =>
        dependencyNodeManager.AddChildDependency(parentDependency, childDependency);

    public void SetDependencyIsDevelopmentStatus(ResolvedDependencyV2 childNode, bool markAsDev) =>
        dependencyNodeManager.SetDependencyIsDevelopmentStatus(childNode, markAsDev);

    public bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency) => dependencyNodeManager.ContainEquivalentOfDependency(dependency);

    public DependencyResolverStatus GetDependencyResolverStatus() => _dependencyResolverStatus;

    public void SetPackageManagerFile(string packageManagerFile) => _packageManagerFile = packageManagerFile;

    public void SetResolvingModuleType(ResolvingModuleType resolvingModuleType) => _resolvingModuleType = resolvingModuleType;

    public void SetDependencyResolverStatus(DependencyResolverStatus dependencyResolverStatus) => _dependencyResolverStatus = dependencyResolverStatus;

    public void SetMessage(string message) => _message = message;

    public void SetMavenModuleInfo(MavenModuleInfo mavenModuleInfo) => _mavenModuleInfo = mavenModuleInfo;

    public void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency) =>
        dependencyNodeManager.MarkDependenciesAsDirect(isDirectDependency);

    public bool HasDependencies() => dependencyNodeManager.ContainsAnyDependency();

    public IEnumerable<DependencyResolutionResult> EndDependencyResolution(
        IEnumerable<ResolvedDependencyId> dependencies = null,
        IEnumerable<ResolvedDependencyId> devDependencies = null,
        bool useMavenModules = false)
    {
        // When both arguments are null there is no filter. Otherwise only nodes whose name and
        // version appear in either list are kept. Example: dependencies [(a,1)] and
        // devDependencies null give the set {(a,1)}, so a node b@2 is dropped. Two empty lists
        // drop every resolved node.
        var included = dependencies is null && devDependencies is null
            ? null
            : (dependencies ?? []).Concat(devDependencies ?? []).Select(id => (id.Name, id.Version)).ToHashSet();
        // Both queries are deferred and only run when ToList builds the Dependencies list below.
        var resolved = dependencyNodeManager.GetClonedDependencies().Values.Select(node => node.Dependency)
            .Where(dependency => included is null || included.Contains((dependency.Name, dependency.Version)));
        // Each package gets a fresh Guid and never passes through the node manager, so a package
        // listed twice yields two entries. It is also not merged with a resolved node of the same
        // name and version. Packages from the Development list get isDevelopment true.
        var potentialPrivate = _potentialPrivatePackages.Production.Select(package => (package, isDevelopment: false))
            .Concat(_potentialPrivatePackages.Development.Select(package => (package, isDevelopment: true)))
            .Select(pair => new ResolvedDependencyV2(Guid.NewGuid(), pair.package.Name, pair.package.Version, true, pair.isDevelopment,
                _resolvingModuleType, false, false, null, null, null, true, false, false));

        // Always a one-element collection, even when the status is a failure and the tree is
        // empty.
        return
        [
            new DependencyResolutionResult
            {
                // MavenModuleInfo is only passed on when useMavenModules is set; otherwise it is
                // null even if one was stored.
                PackageManagerFile = _packageManagerFile,
                DependencyResolverStatus = _dependencyResolverStatus,
                ResolvingModuleType = _resolvingModuleType,
                Message = _message,
                Dependencies = resolved.Concat(potentialPrivate).ToList(),
                MavenModuleInfo = useMavenModules ? _mavenModuleInfo : null
            }
        ];
    }
}
