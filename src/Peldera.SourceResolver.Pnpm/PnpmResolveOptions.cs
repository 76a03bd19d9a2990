/*
 * Options that route a manifest to the pnpm resolver. The base gets the Pnpm type and the resolver
 * name under which the registrar module registers PnpmDependencyResolver.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Pnpm;

public sealed class PnpmResolveOptions : ResolveOptions
{
    public string ManifestFile { get; }
    public string LockFile { get; }

    /// <summary>
    /// Both paths are stored exactly as given; the analyzer passes full paths.
    /// </summary>
    public PnpmResolveOptions(string manifestFile, string lockFile)
        : base(DependencyType.Pnpm, nameof(PnpmDependencyResolver))
    {
        ManifestFile = manifestFile;
        LockFile = lockFile;
    }
}
