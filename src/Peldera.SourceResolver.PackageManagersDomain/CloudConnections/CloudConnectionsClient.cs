/*
 * Finds a tenant's cloud connections through a gRPC service. GetIntegrationId pages through
 * connections filtered by name until it finds one with exactly that name, and its id can then be
 * passed to GetIntegrationDetails to read credentials. Both calls send the tenant id from the scan
 * arguments in a header. Both log a failure and return an empty result instead of throwing.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using GrpcCloudConnections;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain.CloudConnections;

public sealed class CloudConnectionsClient : ICloudConnectionsClient
{
    private readonly CloudConnectionService.CloudConnectionServiceClient _client;
    private readonly IExtendedLogger _logger;
    private const string IdentityHeader = "X-Tenant-Identity";
    private readonly IScanArguments _scanArguments;

    public CloudConnectionsClient(
        CloudConnectionService.CloudConnectionServiceClient cloudConnectionServiceClient,
        IScanArgumentsProvider scanArgumentsProvider,
        IExtendedLogger logger)
    {
        _client = cloudConnectionServiceClient;
        _logger = logger;
        // Scan arguments are read once here, so every request from this instance carries the same
        // tenant id.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }
    
    public async Task<string> GetIntegrationId(string integrationName)
    {
        var offset = 0;

        GetConnectionsResponse response;
        
        // Pages of ten are fetched until a match is found or the offset reaches the filtered
        // total; with a total of 23, offsets 0, 10 and 20 are requested and the loop stops at 30.
        do
        {
            var request = new GetConnectionsByNameRequest 
            {
                Offset = offset, 
                Limit = 10, 
                Name = integrationName
            };

            var headers = new Metadata();
            
            headers.Add(new Metadata.Entry(key: IdentityHeader, value: _scanArguments.TenantId));

            try
            {
                response = await _client.getCloudConnectionsByNameAsync(request, headers);

                // Only an exact, case-sensitive name match counts, and the other entries in the
                // page are skipped.
                var matchingCloudConnection = response.CloudConnections
                    .FirstOrDefault(cloudConnection => cloudConnection.Name == integrationName);

                if (matchingCloudConnection != null)
                {
                    return matchingCloudConnection.Id;
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to get cloud connection id for {integrationName}.", e);
                // A failure on any page ends the search, so callers get the same empty string for
                // an error as for no match.
                return string.Empty;
            }

            offset += request.Limit;
            
        } while (offset < response.TotalFilteredCount);
        
        _logger.Warning($"No cloud connection found for {integrationName}.");
        return string.Empty;
    }

    public async Task<IntegrationDetails> GetIntegrationDetails(string integrationId, string integrationName)
    {
        var request = new GetCloudConnectionRequest 
        {
            Id = integrationId
        };

        var headers = new Metadata();
                            
        headers.Add(new Metadata.Entry(key: IdentityHeader, value: _scanArguments.TenantId));
        
        try
        {
            var response = await _client.getCloudConnectionAsync(request, headers);

            // A missing key leaves the value null, which becomes an empty string below; the token
            // field fills Password and registryPrefix fills Url.
            response.VendorSpecificConfig.Fields.TryGetValue("userName", out var username);

            response.VendorSpecificConfig.Fields.TryGetValue("token", out var token);

            response.VendorSpecificConfig.Fields.TryGetValue("registryPrefix", out var registryUrl);

            return new IntegrationDetails(username?.StringValue ?? string.Empty, token?.StringValue ?? string.Empty,
                registryUrl?.StringValue ?? string.Empty);
        }
        catch (Exception e)
        {
            _logger.Error($"Failed to get cloud connection details for {integrationName}.", e);
            return IntegrationDetails.Empty;
        }
    }
}
