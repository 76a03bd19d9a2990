/*
 * Answers cloud-connection lookups without a remote call: for any names or IDs, the integration ID
 * is an empty string and the details are IntegrationDetails.Empty, both as already-completed
 * tasks.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.CloudConnections;

namespace Peldera.SourceResolver.ScaResolver;

[ExcludeFromCodeCoverage]
public sealed class EmptyCloudConnectionsClient : ICloudConnectionsClient
{
    public Task<string> GetIntegrationId(string integrationName)
    {
        return Task.FromResult(string.Empty);
    }

    public Task<IntegrationDetails> GetIntegrationDetails(string integrationId, string integrationName)
    {
        return Task.FromResult(IntegrationDetails.Empty);
    }
}
