/*
 * Per-manifest options for a Maven resolve. They carry the settings file path to use, whether
 * private repositories should be ignored, and, when SBOM-first scanning is on, the module found
 * for that manifest. All three values are set once in the constructor and are read-only
 * afterwards.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Maven.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Maven;

public sealed class MavenResolveOptions : ResolveOptions
{
    public string? ConfigFileFullPath { get; }
    public bool IgnorePrivateRepos { get; }
    public MavenModule? Module { get; }

    /// <summary>
    /// Module stays null when SBOM-first is off or when no module's POM path matched the manifest.
    /// </summary>
    public MavenResolveOptions(bool ignorePrivateRepos = false, string? configFullPath = null, MavenModule? module = null)
        : base(DependencyType.Maven, "MavenDependencyResolver", false)
    {
        IgnorePrivateRepos = ignorePrivateRepos;
        ConfigFileFullPath = configFullPath;
        Module = module;
    }
}
