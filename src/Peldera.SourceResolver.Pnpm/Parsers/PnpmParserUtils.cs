using System;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Pnpm.Parsers;

public sealed class PnpmParserUtils : IPnpmParserUtils
{
    public ResolvedDependencyV2 MapToDependency(string name, string parsedVersion, bool isDirect, bool dev, bool isPrivate = false, string resolvedUrl = null)
    {
        var additionalData = string.IsNullOrEmpty(resolvedUrl)
            ? null
            : new ResolvedDependencyAdditionalData
              {
                  ResolvedUrl = resolvedUrl,
              };

        return new ResolvedDependencyV2(Guid.NewGuid(), name, parsedVersion, isDirect, dev, ResolvingModuleType.NodeModule, isOptional: false, isBundled: false, additionalData, childDependencies: null, resolutionContext: null, isPrivate: isPrivate, isStandardProcessed: false, isResultProcessed: false);
    }

    public (string name, string version) ParsePnpmKey(string pnpmKey, float lockfileVersion)
    {
        var trimmedRegistry = TrimRegistry(pnpmKey, lockfileVersion);
        var (scope, dPath) = SeparateScope(trimmedRegistry);
        var (name, dPathWithoutName) = SeparateName(lockfileVersion, dPath);

        name = scope == string.Empty ? name : $"{scope}/{name}";
        var version = TrimPeerDeps(lockfileVersion, dPathWithoutName);
        return (name, version);
    }

    /// <summary>
    /// Peer dependencies can be not exact, and should be trimmed to be used as a version part in pnpm snapshot key
    /// Only the exact peer dependencies with version are stored on package level
    /// </summary>
    public string TrimPeerDeps(float lockfileVersion, string dPath)
    {
        var peerSplitter = lockfileVersion < 6.0f ? "_" : "(";
        return dPath.Split(peerSplitter)[0];
    }

    /// <summary>
    /// Registry does not matter to match packages
    /// </summary>
    private string TrimRegistry(string pnpmKey, float lockfileVersion)
    {
        var trimmedRegistry = pnpmKey;
        if (lockfileVersion < 9.0d)
        {
            var split = pnpmKey.Split("/", 2);
            if (split.Length == 2)
            {
                trimmedRegistry = split[1];
            }
        }

        return trimmedRegistry;
    }

    private (string name, string dPath) SeparateName(float lockfileVersion, string dPath)
    {
        var splitter = lockfileVersion < 6.0f ? "/" : "@";
        var split = dPath.Split(splitter);
        var name = split[0];
        dPath = split[1];
        return (name, dPath);
    }

    private (string scope, string dPath) SeparateScope(string dPath)
    {
        var scope = "";
        if (dPath.StartsWith("@"))
        {
            var split = dPath.Split("/", 2);
            scope = split[0];
            dPath = split[1];
        }

        return (scope, dPath);
    }
}
