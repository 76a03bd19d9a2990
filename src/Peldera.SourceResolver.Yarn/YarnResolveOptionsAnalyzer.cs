using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Peldera.SourceResolver.Yarn.Services;
using YamlDotNet.Serialization;

namespace Peldera.SourceResolver.Yarn;

/// <summary>
/// Every package.json with a yarn.lock beside it is resolved from that lock file; a package.json with no lock file of
/// any package manager beside it is resolved by yarn too, unless it is a workspace of a package.json above it, an
/// importer of a pnpm-lock.yaml above it, or lies in node_modules.
/// </summary>
public sealed class YarnResolveOptionsAnalyzer(IFileSystem fileSystem, IExtendedLogger logger, IExecutionTimeCollector executionTimeCollector,
    IScanArgumentsProvider scanArgumentsProvider, IStoreScanFiles storeScanFiles, IWorkspacesCollector workspacesCollector)
    : LockFileResolveOptionsAnalyzer(fileSystem, logger, executionTimeCollector, scanArgumentsProvider, storeScanFiles,
        "Yarn", Constants.ManifestFileName, Constants.LockFileName)
{
    private static readonly string[] OtherLockFiles = ["pnpm-lock.yaml", "package-lock.json", "npm-shrinkwrap.json"];

    /// <summary>
    /// Whether a package.json in the directory is another package manager's (its lock file is there, or a
    /// pnpm-lock.yaml above it names the directory among its importers) or lies in node_modules.
    /// </summary>
    internal static bool IsLeftToOthers(IFileSystem fileSystem, string baseDirectory, string directory) =>
        OtherLockFiles.Any(file => fileSystem.File.Exists(fileSystem.Path.Combine(directory, file)))
        || fileSystem.Path.GetRelativePath(baseDirectory, directory).Split('/').Contains("node_modules")
        || ParentsWithin(fileSystem, baseDirectory, directory).Any(parent => IsPnpmImporter(fileSystem, parent, directory));

    private static IEnumerable<string> ParentsWithin(IFileSystem fileSystem, string baseDirectory, string directory)
    {
        for (var parent = fileSystem.Path.GetDirectoryName(directory); parent is not null && parent.StartsWith(baseDirectory);
             parent = fileSystem.Path.GetDirectoryName(parent))
        {
            yield return parent;
        }
    }

    private static bool IsPnpmImporter(IFileSystem fileSystem, string parent, string directory)
    {
        var lockFile = fileSystem.Path.Combine(parent, "pnpm-lock.yaml");
        return fileSystem.File.Exists(lockFile)
               && new Deserializer().Deserialize<Dictionary<string, object>>(fileSystem.File.ReadAllText(lockFile))
                   ?.GetValueOrDefault("importers") is Dictionary<object, object> importers
               && importers.ContainsKey(fileSystem.Path.GetRelativePath(parent, directory));
    }

    protected override ResolveOptions CreateResolveOptions(string manifestFullPath, string lockFileFullPath) =>
        new YarnResolveOptions(manifestFullPath, lockFileFullPath);

    protected override bool IsResolvable(string baseDirectory, string manifestFullPath, string lockFileFullPath)
    {
        if (fileSystem.File.Exists(lockFileFullPath))
        {
            return true;
        }

        var directory = fileSystem.Path.GetDirectoryName(manifestFullPath)!;
        if (IsLeftToOthers(fileSystem, baseDirectory, directory))
        {
            return false;
        }

        foreach (var parent in ParentsWithin(fileSystem, baseDirectory, directory))
        {
            var parentManifest = fileSystem.Path.Combine(parent, Constants.ManifestFileName);
            if (fileSystem.File.Exists(parentManifest) && workspacesCollector
                    .CollectWorkspacesFiles(baseDirectory, parent, fileSystem.File.ReadAllText(parentManifest))
                    .Any(file => file.FilePath == fileSystem.Path.GetFullPath(manifestFullPath)))
            {
                return false;
            }
        }

        return true;
    }
}
