/*
 * Declares setting a scan cancellation context from a timeout in seconds plus an optional external
 * token, and reading it back.
 */
using System.Threading;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

public interface ICancellationTokenProvider
{
    CancellationTokenContext SetScanCancellationToken(int scanTimeoutInSeconds, CancellationToken externalCancellationToken = default);
    CancellationTokenContext GetScanCancellationToken();
}
