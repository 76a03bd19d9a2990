/*
 * Contract for finding a cloud connection id by name and fetching its integration details.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.CloudConnections;

public interface ICloudConnectionsClient
{
    Task<string> GetIntegrationId(string integrationName);
    Task<IntegrationDetails> GetIntegrationDetails(string integrationId, string integrationName);
}
