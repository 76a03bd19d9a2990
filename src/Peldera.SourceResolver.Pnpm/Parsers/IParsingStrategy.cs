/*
 * A lock file parser chosen by version: ShouldParse checks the version, and Parse adds the file's
 * dependencies to the service.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Pnpm.Models;

namespace Peldera.SourceResolver.Pnpm.Parsers;

public interface IParsingStrategy
{
    bool ShouldParse(float lockFileVersion);
    void Parse(IDependencyResolutionService dependencyResolutionService, PnpmLockFile lockFile, float lockFileVersion);
}
