/*
 * Keeps one scan token per async flow. The token cancels when the timeout elapses or when the
 * caller's token cancels. Before any set, GetScanCancellationToken returns a token that never
 * cancels.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

public sealed class CancellationTokenProvider : ICancellationTokenProvider
{
    private readonly AsyncLocal<CancellationTokenContext> _context = new();

    public CancellationTokenContext SetScanCancellationToken(int scanTimeoutInSeconds, CancellationToken externalCancellationToken = default)
    {
        // The timer starts at this call. For example, 600 cancels ten minutes after
        // SetScanCancellationToken runs.
        var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(scanTimeoutInSeconds));
        var combined = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, externalCancellationToken);
        return _context.Value = new CancellationTokenContext(combined.Token);
    }

    public CancellationTokenContext GetScanCancellationToken() => _context.Value ?? new CancellationTokenContext(CancellationToken.None);
}
