/*
 * Gives the file names the Yarn resolver cares about, the manifest and the lock file;
 * ResolutionConfigurationGenerator keeps only analyzed files that match such patterns.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Yarn;

public class YarnResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns =>
        new([Constants.ManifestFileName, Constants.LockFileName]);
}
