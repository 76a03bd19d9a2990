/*
 * Splits pnpm package keys into a name and a version, and builds dependency records. ParsePnpmKey
 * runs three steps in order. It drops the leading segment for lock files before 9.0, splits off an
 * @scope, then separates the name from the version and cuts the peer suffix. The separators depend
 * on the lock file version.
 */
using System;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Pnpm.Parsers;

public sealed class PnpmParserUtils : IPnpmParserUtils
{
    public ResolvedDependencyV2 MapToDependency(string name, string parsedVersion, bool isDirect, bool dev, bool isPrivate = false, string resolvedUrl = null)
    {
        // The URL is attached only when it is non-empty; otherwise no additional data is created.
        var additionalData = string.IsNullOrEmpty(resolvedUrl)
            ? null
            : new ResolvedDependencyAdditionalData
              {
                  ResolvedUrl = resolvedUrl,
              };

        // Each call gets a fresh Guid, so two calls for the same package produce distinct records.
        return new ResolvedDependencyV2(Guid.NewGuid(), name, parsedVersion, isDirect, dev, ResolvingModuleType.NodeModule, isOptional: false, isBundled: false, additionalData, childDependencies: null, resolutionContext: null, isPrivate: isPrivate, isStandardProcessed: false, isResultProcessed: false);
    }

    public (string name, string version) ParsePnpmKey(string pnpmKey, float lockFileVersion)
    {
        var trimmedRegistry = TrimRegistry(pnpmKey, lockFileVersion);
        var (scope, dependencyPath) = SeparateScope(trimmedRegistry);
        var (name, pathWithoutName) = SeparateName(lockFileVersion, dependencyPath);

        name = scope == string.Empty ? name : $"{scope}/{name}";
        var version = TrimPeerDeps(lockFileVersion, pathWithoutName);
        return (name, version);
    }

    /// <summary>
    /// Peer dependencies can be not exact, and should be trimmed to be used as a version part in pnpm snapshot key
    /// Only the exact peer dependencies with version are stored on package level
    /// </summary>
    public string TrimPeerDeps(float lockFileVersion, string dependencyPath)
    {
        // Before 6.0 the suffix starts at "_", and later at "(". Taking the first split part keeps
        // everything before the first splitter, or the whole path if there is none.
        var peerSplitter = lockFileVersion < 6.0f ? "_" : "(";
        return dependencyPath.Split(peerSplitter)[0];
    }

    /// <summary>
    /// Registry does not matter to match packages
    /// </summary>
    private string TrimRegistry(string pnpmKey, float lockFileVersion)
    {
        var trimmedRegistry = pnpmKey;
        if (lockFileVersion < 9.0f)
        {
            // Everything up to and including the first "/" is dropped, so "/lodash/4.17.21"
            // becomes "lodash/4.17.21".
            var split = pnpmKey.Split("/", 2);
            if (split.Length == 2)
            {
                trimmedRegistry = split[1];
            }
        }

        return trimmedRegistry;
    }

    private (string name, string dependencyPath) SeparateName(float lockFileVersion, string dependencyPath)
    {
        var splitter = lockFileVersion < 6.0f ? "/" : "@";
        var split = dependencyPath.Split(splitter);
        var name = split[0];
        dependencyPath = split[1];
        return (name, dependencyPath);
    }

    private (string scope, string dependencyPath) SeparateScope(string dependencyPath)
    {
        var scope = "";
        // The scope is removed first so that the "@" separator search in SeparateName does not
        // stop at the scope's leading "@".
        if (dependencyPath.StartsWith("@"))
        {
            var split = dependencyPath.Split("/", 2);
            scope = split[0];
            dependencyPath = split[1];
        }

        return (scope, dependencyPath);
    }
}
