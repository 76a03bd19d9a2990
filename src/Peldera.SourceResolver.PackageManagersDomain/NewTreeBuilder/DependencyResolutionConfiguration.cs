using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

/// <summary>
/// Options per manifest file plus the configuration files found for the resolution phase.
/// </summary>
public sealed class DependencyResolutionConfiguration
{
    public Dictionary<string, ResolveOptions> FileResolveConfigurations { get; } = new();
    public List<string> ConfigurationFiles { get; } = new();
}
