/*
 * Declares that Maven dependency resolution handles the files whose name equals the Maven manifest
 * file-name constant.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Maven;

internal sealed class MavenDependencyResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new(Constants.ManifestFileName);
}
