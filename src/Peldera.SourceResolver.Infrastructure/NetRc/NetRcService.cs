/*
 * Sends REST requests with basic authentication taken from a netrc file when one is found. The
 * file is looked up once and parsed, and the result is cached for the instance. A request first
 * tries the entry whose machine matches the request host, then the default entry, and finally no
 * Authorization header. Each 401 response or exception moves it on to the next step. _authAttempts
 * carries the current step between ConfigureAuthenticationHeader and the retry callback, so
 * RequestCall resets it before each request.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Polly;
using Polly.Retry;
using RestSharp;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Infrastructure.NetRc;

public sealed class NetRcService : INetRcService
{
    private int _authAttempts;
    private IEnumerable<NetRcCredential> _credentials;
    private readonly INetRcParser _netRcParser;
    private readonly IUserContext _userContext;
    private readonly IProjectContext _projectContext;
    private readonly IScanArguments _scanArguments;
    private readonly IFileSystem _fileSystem;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IExtendedLogger _logger;

    public NetRcService(INetRcParser netRcParser,
        IUserContextProvider userContextProvider,
        IProjectContextProvider projectContextProvider,
        IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem,
        IOperatingSystemProvider operatingSystemProvider, IExtendedLogger logger)
    {
        _netRcParser = netRcParser;
        // The contexts are read once here, so this instance keeps the values that were current
        // when it was constructed.
        _userContext = userContextProvider.GetUserContext();
        _projectContext = projectContextProvider.GetProjectContext();
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _fileSystem = fileSystem;
        _operatingSystemProvider = operatingSystemProvider;
        _logger = logger;
    }

    public string GetNetRcPath() => GetNetRcLocation();

    public async Task<IRestResponse> RequestCall(IRestClient httpClient, RestRequest request)
    {
        _credentials = await GetCredentials();
        // With no credentials the request is sent once, with no retry policy and no header change.
        switch (_credentials.Any())
        {
            case true:
                _logger.Debug("Found netrc credentials.");
                _authAttempts = 0;

                ConfigureAuthenticationHeader(httpClient, request);

                var policy = CreatePolicyForAuthenticatedRequests(httpClient, request);

                // Worked case with both a host entry and a default entry: retries is 2, and the
                // first send uses the host entry. A 401 moves to the default entry, and a second
                // 401 removes the header for a third and final send.
                return await policy.ExecuteAsync(async () => await httpClient.ExecuteAsync(request));
            default:
            {
                return await httpClient.ExecuteAsync(request);
            }
        }
    }

    private async Task<IEnumerable<NetRcCredential>> GetCredentials()
    {
        if (_credentials != null)
        {
            return _credentials;
        }
            
        var netRcPath = GetNetRcLocation();

        if (string.IsNullOrEmpty(netRcPath))
        {
            // RequestCall stores this empty list like a parsed one, so the file search is not
            // repeated on later calls.
            return new List<NetRcCredential>();
        }

        return await _netRcParser.Parse(netRcPath);
    }

    private AsyncRetryPolicy<IRestResponse> CreatePolicyForAuthenticatedRequests(IRestClient httpClient, RestRequest request)
    {
        // The policy allows one retry for each credential set that exists for this request. After
        // every available set has been tried, the final send goes without a header.
        var retries = 0;
        var uri = httpClient.BuildUri(request);

        if (GetLocalCredentials(uri) != null)
        {
            retries++;
        }

        if (GetDefaultCredentials() != null)
        {
            retries++;
        }


        var policy = Policy.HandleResult<IRestResponse>(r => r.StatusCode == HttpStatusCode.Unauthorized)
            .Or<Exception>()
            .WaitAndRetryAsync(retries, _ => TimeSpan.FromSeconds(1),
                (_, _) =>
                {
                    _logger.Debug($"Unauthorized - Retrying {_authAttempts} attempt");

                    ConfigureAuthenticationHeader(httpClient, request);
                });
        
        return policy;
    }

    private void ConfigureAuthenticationHeader(IRestClient httpClient, RestRequest request)
    {
        _authAttempts++;

        // Step 1 is the host entry, step 2 is the default entry, and any later step removes the
        // header. A missing entry makes the method call itself to skip to the next step; with no
        // host entry, for example, it goes straight from step 1 to step 2.
        switch (_authAttempts)
        {
            case 1:
                var uri = httpClient.BuildUri(request);
                var localCredentials = GetLocalCredentials(uri);

                if (localCredentials == null)
                {
                    ConfigureAuthenticationHeader(httpClient, request);
                    return;
                }
                
                httpClient.AddBasicAuthentication(request, localCredentials.Login, localCredentials.Password);
                break;
            case 2:
                var defaultCredentials = GetDefaultCredentials();

                if (defaultCredentials == null)
                {
                    ConfigureAuthenticationHeader(httpClient, request);
                    return;
                }
                
                httpClient.AddBasicAuthentication(request, defaultCredentials.Login, defaultCredentials.Password);
                break;
            default:
                httpClient.RemoveHeader(request, "Authorization");
                break;
        }
    }

    private NetRcCredential GetLocalCredentials(Uri uri)
    {
        return _credentials.FirstOrDefault(a =>
            a.Machine.Equals(uri.Host, StringComparison.OrdinalIgnoreCase) ||
            a.Machine.Equals(uri.Authority, StringComparison.OrdinalIgnoreCase));
    }

    private NetRcCredential GetDefaultCredentials()
    {
        return _credentials.FirstOrDefault(a => a.IsDefault);
    }

    private string GetNetRcLocation()
    {
        // The search order is the path from the scan arguments, then the Unix and Windows file
        // names in the project folder, then the OS-specific name in the user's home folder.
        if (_fileSystem.File.Exists(_scanArguments.NetRcPath))
        {
            return _scanArguments.NetRcPath;
        }

        var netRcPath = _fileSystem.Path.Combine(_projectContext.ProjectPath, Constants.UnixCredentialsName);

        if (_fileSystem.File.Exists(netRcPath))
        {
            return netRcPath;
        }

        netRcPath = _fileSystem.Path.Combine(_projectContext.ProjectPath, Constants.WindowsCredentialsName);

        if (_fileSystem.File.Exists(netRcPath))
        {
            return netRcPath;
        }

        var userHomeDirectory = _userContext.GetUserFilePath();
        netRcPath = _fileSystem.Path.Combine(userHomeDirectory, GetNetRcFileName());

        if (_fileSystem.File.Exists(netRcPath))
        {
            return netRcPath;
        }

        return string.Empty;
    }

    private string GetNetRcFileName()
    {
        if (!_operatingSystemProvider.IsWindows())
        {
            return Constants.UnixCredentialsName;
        }

        return Constants.WindowsCredentialsName;
    }
}
