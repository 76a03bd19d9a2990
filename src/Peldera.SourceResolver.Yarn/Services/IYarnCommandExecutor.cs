/*
 * Contract for running Yarn and npm work in a directory: installing dependencies, checking for
 * Yarn, clearing its cache and reading registries in use.
 */
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Yarn.Services;

public interface IYarnCommandExecutor: IExecutionEnvironmentInfoCommandExecutor
{
    Task InstallYarnDependencies(string dirPath, bool ignoreDevDependencies = false);
        
    Task<bool> IsInstalled();

    Task CleanYarnCache(string workingDirectory);

    Task<string?> GetYarnRegistryInUse(string workingDirectory);
    Task<string?> GetNpmRegistryInUse(string dirPath);

    /// <summary>
    /// Installs from the manifest content rather than a file path and returns MissingPackage
    /// entries.
    /// </summary>
    Task<IEnumerable<MissingPackage>> InstallMainFileDependencies(string workingDirectory,
        string originalFileContent,
        bool ignoreDevDependencies,
        bool useDefaultRegistry);

    /// <summary>
    /// Same work for each workspace file, with MissingPackage entries grouped under string keys.
    /// </summary>
    Task<IDictionary<string, IEnumerable<MissingPackage>>> InstallWorkspacesFilesDependencies(
        string workingDirectory, IReadOnlySet<WorkspaceFile> workspacesFiles,
        bool ignoreDevDependencies, bool useDefaultRegistry);
}
