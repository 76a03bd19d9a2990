/*
 * The contract for reading a Gemfile.lock at a path and adding its gems to a resolution, marked as
 * development or not.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor;

public interface IRubyGemsLockFileProcessor
{
    Task ProcessLockFile(IDependencyResolutionService resolutionService, string lockFilePath, bool isDevelopment);
}
