/*
 * Builds the optional web proxy for outgoing HTTP clients from the proxy entries in the scan
 * arguments, which are read once from the provider in the constructor and kept for the service's
 * lifetime. GetClientProxy returns null when neither an HTTP nor an HTTPS entry exists; otherwise
 * it picks one entry through GetProxyVariables, turns host and port into a proxy URI, and attaches
 * credentials when both user and password are given.
 */
using System.Net;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.HttpRequests;

public sealed class ClientProxyService : IClientProxyService
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;
    
    public ClientProxyService(IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _logger = logger;
    }
    
    public WebProxy GetClientProxy()
    {
        if (_scanArguments?.Proxies == null || (!_scanArguments.Proxies.ContainsKey(ProxyType.HTTP) && !_scanArguments.Proxies.ContainsKey(ProxyType.HTTPS)))
        {
            return null;
        }

        try
        {
            var proxy = GetProxyVariables();
            var webProxy = new WebProxy(new Uri((proxy.Host.StartsWith("http") ? proxy.Host : "http://" + proxy.Host) + ":" + proxy.Port));
            if (!string.IsNullOrEmpty(proxy.User) && !string.IsNullOrEmpty(proxy.Password))
            {
                webProxy.Credentials = new NetworkCredential(proxy.User, proxy.Password);
            }

            return webProxy;
        }
        catch (Exception ex)
        {
            _logger.Warning("An error occurred while configuring the proxy!", ex);
            throw;
        }
    }

    /// <summary>
    /// Prefers the HTTPS entry and falls back to HTTP. It indexes the map directly, so it needs the
    /// guard in GetClientProxy to have found at least one of the two keys.
    /// </summary>
    public Proxy GetProxyVariables()
    {
        return !_scanArguments.Proxies.ContainsKey(ProxyType.HTTPS)
            ? _scanArguments.Proxies[ProxyType.HTTP]
            : _scanArguments.Proxies[ProxyType.HTTPS];
    }
}

public sealed class Proxy
{
    public string Host { get; set; }
    public string Port { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
}
