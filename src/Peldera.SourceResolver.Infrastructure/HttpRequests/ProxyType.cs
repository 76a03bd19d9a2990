/*
 * Lists two proxy schemes: HTTP and HTTPS.
 */
namespace Peldera.SourceResolver.Infrastructure.HttpRequests;

public enum ProxyType
{
    HTTP,
    HTTPS,
}
