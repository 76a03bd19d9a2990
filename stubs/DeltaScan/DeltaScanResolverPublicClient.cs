/*
 * Stand-in for the delta-scan resolver service that keeps reference scans for later scans of the
 * same project. It keeps them in memory for the life of the process, each until its time to live
 * runs out.
 */
using System.Collections.Concurrent;
using Peldera.SourceResolver.Interfaces.DeltaScan;

namespace Peldera.SourceResolver.DeltaScan;

public sealed class InMemoryDeltaScanResolverPublicClient : IDeltaScanResolverPublicClient
{
    private readonly ConcurrentDictionary<(Guid ProjectId, string Hash), (Guid ScanId, DateTime ExpiresUtc)> _referenceScans = new();

    public Task<bool> PostReferenceScanAsync(Guid projectId, string hash, Guid scanId, bool isReferenceScan, int ttlInDays)
    {
        if (!isReferenceScan)
        {
            return Task.FromResult(false);
        }

        _referenceScans[(projectId, hash)] = (scanId, DateTime.UtcNow.AddDays(ttlInDays));
        return Task.FromResult(true);
    }
}
