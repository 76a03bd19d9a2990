/*
 * Options for resolving one manifest with Yarn. They hold the manifest and lock file full paths
 * that YarnResolveOptionsAnalyzer passes, and name the resolver that DependencyResolvingService
 * looks up.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Yarn;

public sealed class YarnResolveOptions : ResolveOptions
{
    public string ManifestFile { get; }
    public string LockFile { get; }

    public YarnResolveOptions(string manifestFile, string lockFile)
        : base(DependencyType.Yarn, nameof(YarnDependencyResolver))
    {
        ManifestFile = manifestFile;
        LockFile = lockFile;
    }
}
