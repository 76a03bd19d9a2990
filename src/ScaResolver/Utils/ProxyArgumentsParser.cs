/*
 * Parses proxy strings of the form type:host:port, with an optional @user:password, into at most
 * one proxy per type. Each entry is matched against a pattern, and a match becomes an HTTP or
 * HTTPS proxy. The password may name an environment variable, whose value is then used instead. An
 * entry that does not match, or a second entry of a type already seen, throws ArgumentException
 * and ends the parse.
 */
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Peldera.Infra;

namespace ScaResolver.Utils
{
    public static class ProxyArgumentsParser
    {
        /// <summary>
        /// The type must be lowercase http or https, the host takes letters, digits, dots and
        /// dashes, and the port is one to five digits. The user part stops at the first colon or
        /// at-sign, and the password takes everything after it, so the password may itself contain
        /// colons.
        /// </summary>
        private static readonly Regex ProxyRegex = new("^(?<type>http|https)(\\:)(?<host>[0-9a-zA-Z-.]+)(\\:)(?<port>\\d{1,5})((\\@)(?<username>[^:@]+)(\\:)(?<password>.+))?$");
        private const string TypeField = "type";
        private const string HostField = "host";
        private const string PortField = "port";
        private const string UsernameField = "username";
        private const string PasswordField = "password";

        public static IDictionary<ProxyType, Proxy> ParseProxies(ICollection<string> proxies)
        {
            var proxiesByType = new Dictionary<ProxyType, Proxy>();

            foreach (var proxy in proxies)
            {
                if (ProxyRegex.IsMatch(proxy))
                {
                    var match = ProxyRegex.Match(proxy);
                    var type = match.Groups[TypeField].Value;
                    var host = match.Groups[HostField].Value;
                    // The port stays as the matched digit string.
                    var port = match.Groups[PortField].Value;
                    var username = match.Groups[UsernameField].Value;
                    var password = match.Groups[PasswordField].Value;

                    var (proxyType, newProxy) = type.ToLower() switch
                    {
                        "http" => (ProxyType.HTTP, new Proxy { Host = host, Port = port }),
                        "https" => (ProxyType.HTTPS, new Proxy { Host = host, Port = port }),
                        _ => throw new ArgumentException("Unable to retrieve proxy type. Please make sure you are using http and/or https as proxy types.")
                    };

                    // Credentials are set only when both parts matched. Example:
                    // https:proxy.local:8443@svc:PASS_VAR gives user svc and the value of PASS_VAR
                    // if that variable is defined, otherwise the literal PASS_VAR.
                    if (!username.IsNullOrEmpty() && !password.IsNullOrEmpty())
                    {
                        newProxy.User = username;
                        newProxy.Password = password.EnvironmentVariableOrValue();
                    }

                    // A repeated type fails the whole parse instead of replacing the first entry.
                    if (proxiesByType.ContainsKey(proxyType))
                    {
                        throw new ArgumentException("Proxy type already exists. Please make sure there is only one proxy for each type (HTTP and/or HTTPS).");
                    }

                    proxiesByType[proxyType] = newProxy;
                }
                else
                {
                    throw new ArgumentException("Unable to retrieve proxy string components.\n" +
                                                "Proxy strings should be http:HOSTNAME:PORT and/or https:HOSTNAME:PORT .\n" +
                                                "If the proxy needs authentication, please include it as so: http:HOSTNAME:PORT@USERNAME:PASSWORD and/or https:HOSTNAME:PORT@USERNAME:PASSWORD .");
                }
            }

            return proxiesByType;
        }
    }
}
