/*
 * Awaits a dependency-resolution task and turns its cancellation into a logged
 * ScanExecutionException that carries the ResolutionTimeout code and the original exception.
 */
using Peldera.Logging.Abstractions.Interfaces;
using System;
using System.Threading.Tasks;

namespace ScaResolver.Utils;

public static class ScanCancellationExtensions
{
    private const string LocalResolutionTimeoutMessage = "Local dependency resolution exceeded the configured --resolver-timeout and was aborted by the engine. A package-manager subprocess (e.g. npm) may have been stalled on a network/registry call. Investigate the package manager, or adjust the --resolver-timeout value.";

    public static async Task AwaitScanResolutionAsync(this Task resolutionTask, IExtendedLogger logger)
    {
        try
        {
            await resolutionTask;
        }
        catch (OperationCanceledException ex)
        {
            // Any OperationCanceledException, including a cancelled task, is logged and then
            // rethrown wrapped; other exceptions pass through unchanged.
            logger.Error(LocalResolutionTimeoutMessage, ex);
            throw new ScanExecutionException(LocalResolutionTimeoutMessage, ErrorCodes.ResolutionTimeout, ex);
        }
    }
}
