/*
 * Fetches registry configurations from a gRPC service, either all configurations for a project or
 * a single one by id. Each call sends two headers: an authentication type set to the service
 * value, and the tenant id from the scan arguments read at construction. Any exception is logged
 * and turned into a new, empty response message, so callers cannot tell a failure from a result
 * with no data.
 */
using Grpc.Core; 
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.MicroserviceCommunication;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using RegistriesConfiguration;
using static RegistriesConfiguration.RegistriesConfigurationService;

namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Services;

public sealed class RegistriesConfiguration : IRegistriesConfiguration
{
    private readonly RegistriesConfigurationServiceClient _client;
    private readonly IExtendedLogger _logger;
    private const string AuthenticationTypeHeader = "Lordavio-Authentication-Type";
    private const string TenantIdHeader = "Lordavio-Tenant-Id";
    private readonly IScanArguments _scanArguments;

    public RegistriesConfiguration(RegistriesConfigurationServiceClient registriesConfigurationServiceClient,
        IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _client = registriesConfigurationServiceClient;
        _logger = logger;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }
    
    public async Task<ListOfConfigurationModels> GetConfigurationsForProject_Grpc(string projectId)
    {
        try
        {
            var request = new ProjectLookup { Id = projectId };
            
            // Both headers are rebuilt on each call and passed to the service as request metadata.
            var authenticationHeader = new Metadata.Entry(
                key: AuthenticationTypeHeader,
                value: AuthenticationTypes.Service);

            var tenantHeader = new Metadata.Entry(
                key: TenantIdHeader,
                value: _scanArguments.TenantId) ;

            var headers = new Metadata
            {
                authenticationHeader,
                tenantHeader
            };

            return await _client.ListConfigurationsForProjectAsync(request, headers);
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to get configurations from gRPC.", ex);
            // On failure an empty list message is returned, which looks the same as a project that
            // has no configurations.
            return new ListOfConfigurationModels();
        }
    }

    public async Task<ConfigurationModel> GetConfiguration_Grpc(string configurationId)
    {
        try
        {
            var authenticationHeader = new Metadata.Entry(
                key: AuthenticationTypeHeader,
                value: AuthenticationTypes.Service);

            var tenantHeader = new Metadata.Entry(
                key: TenantIdHeader,
                value: _scanArguments.TenantId) ;
            
            var headers = new Metadata
            {
                authenticationHeader,
                tenantHeader
            };
            
            var request = new ConfigurationLookup { Id = configurationId };
            return await _client.GetConfigurationAsync(request, headers);
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to get configurations from gRPC.", ex);
            // On failure a default ConfigurationModel is returned rather than null, with its
            // fields at protobuf defaults.
            return new ConfigurationModel();
        }
    }
}
