/*
 * Keeps, for each config file path, the content it had before proxies were first written.
 * CleanYarnConfig touches only the paths recorded this way, restores them from the record and
 * drops their entries, so the record lives on this instance between the two calls.
 */
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Yarn.Services;

/// <summary>
/// Writes the scan's proxies into yarn's configuration files (.yarnrc for yarn 1, .yarnrc.yml for later yarns), and
/// puts each file back as it was afterwards: a file that was not there is deleted.
/// </summary>
public sealed class YarnConfig(IFileSystem fileSystem, IScanArgumentsProvider scanArgumentsProvider) : IYarnConfig
{
    /// <summary>
    /// A null value marks a file that did not exist before.
    /// </summary>
    private readonly Dictionary<string, string?> _originalContents = new();

    public async Task BuildProxies(IEnumerable<string> configFiles)
    {
        var proxies = scanArgumentsProvider.GetScanArguments().Proxies;
        // With no proxies nothing is recorded, so a later clean changes nothing.
        if (proxies is null || proxies.Count == 0)
        {
            return;
        }

        foreach (var configFile in configFiles)
        {
            var original = fileSystem.File.Exists(configFile) ? await fileSystem.File.ReadAllTextAsync(configFile) : null;
            // TryAdd keeps the first original if a path is built twice, so a clean restores the
            // content from before the scan and not an earlier proxied version.
            _originalContents.TryAdd(configFile, original);
            var isYml = configFile.EndsWith(".yml");
            var lines = proxies.Select(proxy => (Key: proxy.Key == ProxyType.HTTPS ? isYml ? "httpsProxy" : "https-proxy" : isYml ? "httpProxy" : "proxy",
                    Url: ToUrl(proxy.Value)))
                .Select(proxy => isYml ? $"{proxy.Key}: \"{proxy.Url}\"" : $"{proxy.Key} \"{proxy.Url}\"");
            // A newline is added when the old content lacks one, so the first proxy line starts on
            // a line of its own.
            var prefix = string.IsNullOrEmpty(original) || original.EndsWith('\n') ? original : original + "\n";
            await fileSystem.File.WriteAllTextAsync(configFile, prefix + string.Join("\n", lines) + "\n");
        }
    }

    public async Task CleanYarnConfig(IEnumerable<string> configFiles)
    {
        foreach (var configFile in configFiles.Where(_originalContents.ContainsKey))
        {
            if (_originalContents[configFile] is { } original)
            {
                await fileSystem.File.WriteAllTextAsync(configFile, original);
            }
            else if (fileSystem.File.Exists(configFile))
            {
                fileSystem.File.Delete(configFile);
            }

            _originalContents.Remove(configFile);
        }
    }

    private static string ToUrl(Proxy proxy)
    {
        var credentials = string.IsNullOrEmpty(proxy.User) ? string.Empty
            : $"{Uri.EscapeDataString(proxy.User)}:{Uri.EscapeDataString(proxy.Password ?? string.Empty)}@";
        var host = proxy.Host.Contains("://") ? proxy.Host.Split("://")[1] : proxy.Host;
        var scheme = proxy.Host.Contains("://") ? proxy.Host.Split("://")[0] : "http";
        return $"{scheme}://{credentials}{host}:{proxy.Port}";
    }
}
