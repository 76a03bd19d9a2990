/*
 * Returns an optional WebProxy and optional proxy variables; either result may be null.
 */
using System.Net;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Infrastructure.HttpRequests;

public interface IClientProxyService
{
    WebProxy? GetClientProxy();
    Proxy? GetProxyVariables();
}
