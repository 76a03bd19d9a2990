namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// A package that the package manager failed to install.
/// </summary>
public sealed class MissingPackage
{
}
