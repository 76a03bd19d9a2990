/*
 * The main package.json is installed first, and its workspaces only when that leaves no lock file.
 * The lock file in the working directory is the only sign of success. If the registry in use is
 * not the default, a missing lock leads to one retry on the default registry after the cache is
 * cleaned. Still having no lock ends in an exception.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Yarn.Services;

/// <summary>
/// Installs a package.json and its workspaces to make the yarn.lock, leaving out the packages that yarn cannot install
/// (returned per file). When no lock comes of it with the registry in use, the cache is cleaned and the install runs
/// again on yarn's default registry.
/// </summary>
public sealed class YarnFallbackService(IYarnCommandExecutor yarnCommandExecutor, IFileSystem fileSystem, IExtendedLogger logger) : IYarnFallbackService
{
    public async Task<IDictionary<string, IEnumerable<MissingPackage>>> ApplyFallbackSystem(string workingDirectory, string packageJsonFilePath,
        IReadOnlySet<WorkspaceFile> workspacesFiles, bool ignoreDevDependencies = false)
    {
        var originalContent = await fileSystem.File.ReadAllTextAsync(packageJsonFilePath);
        var lockFile = fileSystem.Path.Combine(workingDirectory, Constants.LockFileName);
        var missing = await Install(useDefaultRegistry: false);
        if (fileSystem.File.Exists(lockFile))
        {
            return missing;
        }

        // The yarn registry is asked first, and npm's only when yarn's command fails.
        var registry = await yarnCommandExecutor.GetYarnRegistryInUse(workingDirectory) ?? await yarnCommandExecutor.GetNpmRegistryInUse(workingDirectory);
        // Without any registry, or when it already is the default (a trailing slash is ignored),
        // there is no retry, and the missing lock throws below.
        if (registry is not null && registry.TrimEnd('/') != YarnCommandExecutor.DefaultRegistry)
        {
            logger.Warning($"yarn could not install from {registry}; trying {YarnCommandExecutor.DefaultRegistry}");
            await yarnCommandExecutor.CleanYarnCache(workingDirectory);
            // The retry's lists replace the first attempt's entirely.
            missing = await Install(useDefaultRegistry: true);
        }

        return fileSystem.File.Exists(lockFile) ? missing
            : throw new InstallDependenciesFailureException("yarn did not make a lock file", ResolvingModuleType.DependencyResolver, "yarn install",
                string.Empty, string.Empty);

        async Task<IDictionary<string, IEnumerable<MissingPackage>>> Install(bool useDefaultRegistry)
        {
            var result = new Dictionary<string, IEnumerable<MissingPackage>>
            {
                [packageJsonFilePath] = await yarnCommandExecutor.InstallMainFileDependencies(workingDirectory, originalContent, ignoreDevDependencies, useDefaultRegistry)
            };
            // Workspaces are installed only when the main install left no lock. Their lists are
            // merged in under their own paths.
            if (workspacesFiles.Count > 0 && !fileSystem.File.Exists(lockFile))
            {
                foreach (var (file, packages) in await yarnCommandExecutor.InstallWorkspacesFilesDependencies(workingDirectory, workspacesFiles,
                             ignoreDevDependencies, useDefaultRegistry))
                {
                    result[file] = packages;
                }
            }

            return result;
        }
    }
}
