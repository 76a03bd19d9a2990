/*
 * Options for resolving one RubyGems manifest, tagged with the RubyGems dependency type and the
 * resolver's class name, which is the same name the registrar module uses as its named
 * registration; LockFile may be null.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.RubyGems;

public sealed class RubyGemsResolveOptions : ResolveOptions
{
    public string ManifestFile { get; }
    public string? LockFile { get; }
    public bool ManifestFileShouldNotBeResolved { get; }
    public RubyGemsResolveOptions(string manifestFile, string? lockFile = null, bool shouldNotBeResolved = false) 
        : base(DependencyType.RubyGems, nameof(RubyGemsDependencyResolver))
    {
        ManifestFile = manifestFile;
        LockFile = lockFile;
        ManifestFileShouldNotBeResolved = shouldNotBeResolved;
    }
}
