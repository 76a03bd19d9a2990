namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

/// <summary>The scan's own timeout token combined with the caller's token.</summary>
public sealed class CancellationTokenContext(CancellationToken scanCombinedCancellationToken)
{
    public CancellationToken ScanCombinedCancellationToken { get; } = scanCombinedCancellationToken;
}
