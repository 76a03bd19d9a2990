/*
 * Copies parsed or keyed values into ScaResolverConfiguration's dictionaries, replacing entries
 * that share a key and keeping all others.
 */
using System.Collections.Generic;
using System.Linq;
using Peldera.SourceResolver.Infrastructure;
using ScaResolver.Utils;

namespace ScaResolver.Configuration;

/// <summary>
/// Fills the dictionaries of <see cref="ScaResolverConfiguration"/> from flag values
/// </summary>
public static class ScaResolverConfigurationExtensions
{
    public static void ProxiesParameters(this ScaResolverConfiguration configuration, IEnumerable<string> proxies)
    {
        // Null proxies become an empty list, so nothing is added; ProxyArgumentsParser turns the
        // strings into keyed entries.
        foreach (var proxy in ProxyArgumentsParser.ParseProxies(proxies?.ToList() ?? new List<string>()))
        {
            configuration.Proxies[proxy.Key] = proxy.Value;
        }
    }

    public static void AdditionalPackageManagerParameters(this ScaResolverConfiguration configuration, string parameters, DependencyType dependencyType)
    {
        // Null or whitespace parameters return early, leaving any earlier value for this
        // DependencyType in place.
        if (!string.IsNullOrWhiteSpace(parameters))
        {
            configuration.AdditionalScanArguments[dependencyType] = parameters;
        }
    }

    public static void AdditionalPackageManagerManifestPatterns(this ScaResolverConfiguration configuration, IDictionary<string, ICollection<string>> patterns)
    {
        // Null patterns add nothing, and a repeated key replaces the earlier collection.
        foreach (var pattern in patterns ?? new Dictionary<string, ICollection<string>>())
        {
            configuration.AdditionalManifestPatterns[pattern.Key] = pattern.Value;
        }
    }
}
