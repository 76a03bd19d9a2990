/*
 * Checks that offline --proxies values of the form type:host:port, optionally followed by
 * @user:VARIABLE, become one proxy per type, with the password read from the environment variable
 * named after the user.
 */
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using ScaResolver.Configuration;
using ScaResolver.Verbs.Offline;
using Xunit;

namespace ScaResolver.Tests;

public class ConfigurationFlagsTests
{
    [Fact]
    public void OfflineFlagsGiveOneProxyPerTypeWithCredentialsReadFromTheNamedVariable()
    {
        // The value that the HTTPS entry's password is read from.
        Environment.SetEnvironmentVariable("SCA_TEST_PROXY_PASSWORD", "secret");
        var flags = new OfflineConfigurationFlags
        {
            ScanPath = ".",
            Proxies = ["http:proxy.local:3128", "https:secure.local:8443@svc:SCA_TEST_PROXY_PASSWORD"]
        };

        var proxies = flags.HandleConfigurationFlags(new ScaResolverConfiguration
        {
            ProjectName = "sample", LogsDirectory = "logs", ContainersImagesCacheDirectory = "images", ResolverResultPath = "."
        }).Proxies;

        // Without an @ part the user stays null.
        Assert.Equal(("proxy.local", "3128", null), (proxies[ProxyType.HTTP].Host, proxies[ProxyType.HTTP].Port, proxies[ProxyType.HTTP].User));
        Assert.Equal(("secure.local", "svc", "secret"), (proxies[ProxyType.HTTPS].Host, proxies[ProxyType.HTTPS].User, proxies[ProxyType.HTTPS].Password));
    }
}
