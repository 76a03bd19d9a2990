/*
 * Tells the scan which file names pnpm resolution needs: the manifest and the lock file.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Pnpm;

public class PnpmResolutionConfiguration : IResolutionConfiguration
{
    /// <summary>
    /// A new pattern is built on each get.
    /// </summary>
    public ScanFilePattern SupportedFilePatterns =>
        new([Constants.ManifestFileName, Constants.LockFileName]);
}
