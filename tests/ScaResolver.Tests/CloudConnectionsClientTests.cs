/*
 * Checks that the cloud connections client, asked for the integration id of an exact name, pages
 * through a fake gRPC service and stops once its pages cover the reported total. The fake holds 25
 * connections and records the offset of each request. The test expects offsets 0, 10 and 20, so a
 * name on the last page and a name matching none both cost three requests, and the second case
 * gives an empty id.
 */
using Grpc.Core;
using GrpcCloudConnections;
using Microsoft.Extensions.Logging.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.CloudConnections;
using Xunit;

namespace ScaResolver.Tests;

public class CloudConnectionsClientTests
{
    /// <summary>Pages through the connections nexus-0 to nexus-24, and refuses a tenth request.</summary>
    private sealed class PagedConnections : CloudConnectionService.CloudConnectionServiceClient
    {
        public List<int> Offsets { get; } = [];

        public override AsyncUnaryCall<GetConnectionsResponse> getCloudConnectionsByNameAsync(GetConnectionsByNameRequest request, CallOptions options)
        {
            Offsets.Add(request.Offset);
            // Fails the tenth request, so a client that kept paging past the total fails the test
            // instead of looping.
            Assert.True(Offsets.Count < 10);
            var page = Enumerable.Range(0, 25).Skip(request.Offset).Take(request.Limit)
                .Select(index => new CloudConnection { Id = $"{index}", Name = $"nexus-{index}" });
            // TotalFilteredCount is 25 on every page whatever the offset, and only the response
            // task is given to the call.
            return new(Task.FromResult(new GetConnectionsResponse { CloudConnections = { page }, TotalFilteredCount = 25 }), null, null, null, null);
        }
    }

    [Theory]
    [InlineData("nexus-24", "24")]
    [InlineData("nexus", "")]
    public async Task TheSearchForAnExactNameEndsAtTheLastPage(string name, string id)
    {
        var logger = new ExtendedLogger(NullLogger.Instance);
        var scanArguments = new ScanArgumentsProvider(logger);
        scanArguments.SetScanArguments(new ScanArguments { TenantId = "t1" });
        var service = new PagedConnections();

        Assert.Equal(id, await new CloudConnectionsClient(service, scanArguments, logger).GetIntegrationId(name));
        Assert.Equal([0, 10, 20], service.Offsets);
    }
}
