/*
 * Helpers shared by pnpm parsers: building a dependency record, splitting a package key into name
 * and version, and cutting peer suffixes by lock file version.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Pnpm.Parsers;

public interface IPnpmParserUtils
{
    ResolvedDependencyV2 MapToDependency(string name, string parsedVersion, bool isDirect, bool dev, bool isPrivate, string resolvedUrl);
    (string name, string version) ParsePnpmKey(string pnpmKey, float lockFileVersion);
    string TrimPeerDeps(float lockFileVersion, string dependencyPath);
}
