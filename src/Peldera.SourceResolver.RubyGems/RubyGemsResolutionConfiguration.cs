/*
 * Tells the scan to collect Gemfile and Gemfile.lock files, and builds a new pattern on every
 * read.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.RubyGems;

public class RubyGemsResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns =>
        new(["Gemfile", "Gemfile.lock"]);
}
