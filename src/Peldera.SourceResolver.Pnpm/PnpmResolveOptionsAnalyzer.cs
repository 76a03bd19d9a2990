/*
 * Adapts the shared lock-file analyzer to pnpm by giving it the "Pnpm" label and the package.json
 * and pnpm-lock.yaml names. The only pnpm-specific step is building the options object from the
 * two full paths the base passes in.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.Pnpm;

/// <summary>
/// Every package.json with a pnpm-lock.yaml beside it is resolved from that lock file.
/// </summary>
public sealed class PnpmResolveOptionsAnalyzer(IFileSystem fileSystem, IExtendedLogger logger, IExecutionTimeCollector executionTimeCollector,
    IScanArgumentsProvider scanArgumentsProvider, IStoreScanFiles storeScanFiles)
    : LockFileResolveOptionsAnalyzer(fileSystem, logger, executionTimeCollector, scanArgumentsProvider, storeScanFiles,
        "Pnpm", Constants.ManifestFileName, Constants.LockFileName)
{
    /// <summary>
    /// PnpmDependencyResolver checks for this exact type and returns an empty result for any other
    /// options object.
    /// </summary>
    protected override ResolveOptions CreateResolveOptions(string manifestFullPath, string lockFileFullPath) =>
        new PnpmResolveOptions(manifestFullPath, lockFileFullPath);
}
