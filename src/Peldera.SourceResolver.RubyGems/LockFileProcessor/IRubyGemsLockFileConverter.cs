using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor;

public interface IRubyGemsLockFileConverter
{
    /// <summary>
    /// Adds the gems read by <paramref name="parser"/>, and the links between them, to the resolution.
    /// </summary>
    void FillDependencies(IRubyGemsLockFileParser parser, IDependencyResolutionService resolutionService, bool isDevelopment);
}
