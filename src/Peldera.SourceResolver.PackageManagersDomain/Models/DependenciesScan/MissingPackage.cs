namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// A package that the package manager failed to install: its name, the version its manifest asks for and its scope.
/// </summary>
public sealed class MissingPackage : Package
{
    public bool IsDevelopment { get; set; }
}
