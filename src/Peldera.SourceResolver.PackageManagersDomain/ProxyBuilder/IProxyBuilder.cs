/*
 * Contract that turns proxy settings keyed by ProxyType into a proxy string of general, HTTP or
 * HTTPS form, with a jvm flag passed to each method.
 */
using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;

public interface IProxyBuilder 
{
    string GetProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
    string GetHttpProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
    string GetHttpsProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
}
