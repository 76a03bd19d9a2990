/*
 * Estimates how long a scan takes from the number of manifest configurations and the total size of
 * the analyzed files, reading the timeout from the scan arguments on each call.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.Interfaces.PredictScanTime;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.DependenciesResolution;

/// <summary>
/// Expects 30 seconds per manifest to resolve and a millisecond per megabyte analyzed, at most
/// the scan's timeout.
/// </summary>
public sealed class PredictScanTimeService(IScanArgumentsProvider scanArgumentsProvider) : IPredictScanTimeService
{
    private static readonly TimeSpan PerResolvedManifest = TimeSpan.FromSeconds(30);

    public TimeSpan PredictScanTime(IReadOnlyCollection<FileMetadata> metadata, IReadOnlyCollection<ManifestResolvingConfiguration> configurations)
    {
        var megabytes = metadata.Sum(file => file.Size) / (1024 * 1024);
        var predicted = PerResolvedManifest * configurations.Count + TimeSpan.FromMilliseconds(megabytes);
        var timeoutInSeconds = scanArgumentsProvider.GetScanArguments().ScanTimeoutInSeconds;

        // Example: 5 configurations and 2048 MB give 150 s + 2.048 s = 152.048 s. With a 120 s
        // timeout that is cut to 120 s, and a timeout of 0 or less caps nothing.
        return timeoutInSeconds > 0 && predicted.TotalSeconds > timeoutInSeconds ? TimeSpan.FromSeconds(timeoutInSeconds) : predicted;
    }
}
