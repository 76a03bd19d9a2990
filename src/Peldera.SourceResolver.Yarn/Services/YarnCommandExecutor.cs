/*
 * All commands go through the command executor in the Yarn environment. Version probes use the
 * short timeout and an empty working directory, while installs and config queries run in the given
 * directory. The install helpers write package.json files to disk and rewrite them as failing
 * packages are dropped, so the files are left in their reduced form when the call returns. Each
 * install reports, per file, the packages it had to drop.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Yarn.Services;

/// <summary>
/// Runs yarn (and node and npm for their versions and registry) in the Yarn execution environment.
/// </summary>
internal sealed class YarnCommandExecutor(IExtendedLogger logger, ICommandExecutor commandExecutor, IFileSystem fileSystem) : IYarnCommandExecutor
{
    private const string PackageManager = "Yarn";
    private const string Language = "Node";
    internal const string DefaultRegistry = "https://registry.yarnpkg.com";
    /// <summary>
    /// Matches the first x.y.z run together with any non-space suffix, so "v1.22.19" matches
    /// "1.22.19".
    /// </summary>
    private static readonly Regex VersionRegex = new(@"(?<version>\d+\.\d+\.\d+\S*)", RegexOptions.Compiled);
    private static readonly Regex FailedPackageRegex = new(
        @"error (?:Package |Couldn't find package |Couldn't find any versions for )""(?<name>[^""]+)""|error An unexpected error occurred: ""\S+/(?<name>[^/""]+): ",
        RegexOptions.Compiled);
    /// <summary>
    /// The order matters: index 1 marks a dropped package as development.
    /// </summary>
    private static readonly string[] Sections = ["dependencies", "devDependencies"];

    public async Task<ExecutionEnvironmentInfo> GetExecutionEnvironmentInfo(ExecutionEnvironment executionEnvironment)
    {
        var yarn = await GetToolVersion(executionEnvironment, PackageManager, "yarn --version");
        var node = await GetToolVersion(executionEnvironment, Language, "node --version");
        return ExecutionEnvironmentInfo.Empty.WithPackageManagerInfo(PackageManager, yarn).WithLanguageInfo(Language, node);
    }

    /// <summary>
    /// Any empty version string, including the one returned when the command fails, counts as not
    /// installed.
    /// </summary>
    public async Task<bool> IsInstalled() => await GetToolVersion(ExecutionEnvironment.Yarn, PackageManager, "yarn --version") != string.Empty;

    public async Task InstallYarnDependencies(string dirPath, bool ignoreDevDependencies = false)
    {
        var (command, result) = await RunInstall(dirPath, ignoreDevDependencies, useDefaultRegistry: false);
        if (!result.Success)
        {
            throw new InstallDependenciesFailureException("yarn install failed", ResolvingModuleType.DependencyResolver, command, result.Error, result.Output);
        }
    }

    public Task CleanYarnCache(string workingDirectory) => Run(workingDirectory, "yarn cache clean");

    /// <summary>
    /// Returns null when the command fails, otherwise the trimmed output.
    /// </summary>
    public async Task<string?> GetYarnRegistryInUse(string workingDirectory) => await GetOutput(workingDirectory, "yarn config get registry");

    public async Task<string?> GetNpmRegistryInUse(string dirPath) => await GetOutput(dirPath, "npm config get registry");

    public async Task<IEnumerable<MissingPackage>> InstallMainFileDependencies(string workingDirectory, string originalFileContent,
        bool ignoreDevDependencies, bool useDefaultRegistry)
    {
        var mainFile = fileSystem.Path.Combine(workingDirectory, Constants.ManifestFileName);
        // The result is keyed by the same path, so the indexing below cannot miss.
        var missing = await InstallRemovingFailedPackages(workingDirectory, new Dictionary<string, string> { [mainFile] = originalFileContent },
            ignoreDevDependencies, useDefaultRegistry);
        return missing[mainFile];
    }

    public Task<IDictionary<string, IEnumerable<MissingPackage>>> InstallWorkspacesFilesDependencies(string workingDirectory,
        IReadOnlySet<WorkspaceFile> workspacesFiles, bool ignoreDevDependencies, bool useDefaultRegistry) =>
        InstallRemovingFailedPackages(workingDirectory, workspacesFiles.ToDictionary(file => file.FilePath, file => file.OriginalContent),
            ignoreDevDependencies, useDefaultRegistry);

    /// <summary>
    /// Writes the files as they were, then installs; while yarn names a package of these files that it cannot install,
    /// that package is taken out of its file and the install runs again. It stops, without a lock file, when the install
    /// fails for another reason.
    /// </summary>
    private async Task<IDictionary<string, IEnumerable<MissingPackage>>> InstallRemovingFailedPackages(string workingDirectory,
        IDictionary<string, string> files, bool ignoreDevDependencies, bool useDefaultRegistry)
    {
        // Each file is parsed once. Later removals edit these objects, and the files are rewritten
        // from them.
        var manifests = files.ToDictionary(file => file.Key, file => JObject.Parse(file.Value));
        var missing = files.Keys.ToDictionary(file => file, _ => new List<MissingPackage>());
        foreach (var (file, content) in files)
        {
            await fileSystem.File.WriteAllTextAsync(file, content);
        }

        while (true)
        {
            var (command, result) = await RunInstall(workingDirectory, ignoreDevDependencies, useDefaultRegistry);
            // The error and output are searched together, and only the first match counts in each
            // round. A successful install has no failed name.
            var failed = result.Success ? null : FailedPackageRegex.Match(result.Error + result.Output);
            var name = failed is { Success: true } ? Uri.UnescapeDataString(failed.Groups["name"].Value) : null;
            // Finds the first file and section that lists the name, going through files in order
            // and dependencies before devDependencies. With no name, the lookup key is empty and
            // nothing is found.
            var found = manifests.SelectMany(manifest => Sections.Select(section => (File: manifest.Key, Section: section,
                Version: manifest.Value[section]?[name ?? string.Empty]))).FirstOrDefault(entry => entry.Version is not null);
            // The loop ends on success, or when the failure names no package listed in these
            // files, for example a transitive one. The packages dropped so far are returned either
            // way, and no exception is thrown here.
            if (found.Version is null)
            {
                if (!result.Success)
                {
                    logger.PackageManagerExecutingCommandFailed(PackageManager, command, null);
                }

                return missing.ToDictionary(file => file.Key, file => (IEnumerable<MissingPackage>)file.Value);
            }

            logger.Warning($"yarn could not install {name}; it is taken out of {found.File} and the install runs again");
            missing[found.File].Add(new MissingPackage { Name = name, Version = (string)found.Version, IsDevelopment = found.Section == Sections[1] });
            // Each round either returns or removes one listed entry, so the loop ends after at
            // most one round more than the number of listed packages.
            found.Version.Parent!.Remove();
            await fileSystem.File.WriteAllTextAsync(found.File, manifests[found.File].ToString());
        }
    }

    private async Task<(string Command, CommandResult Result)> RunInstall(string workingDirectory, bool ignoreDevDependencies, bool useDefaultRegistry)
    {
        // --production leaves out devDependencies, and --registry forces the default registry for
        // this install only.
        var command = "yarn install --non-interactive --ignore-scripts --ignore-engines --no-progress" +
                      (ignoreDevDependencies ? " --production" : string.Empty) + (useDefaultRegistry ? $" --registry {DefaultRegistry}" : string.Empty);
        return (command, await Run(workingDirectory, command));
    }

    private async Task<string?> GetOutput(string workingDirectory, string command)
    {
        var result = await Run(workingDirectory, command);
        return result.Success ? result.Output.Trim() : null;
    }

    private async Task<string> GetToolVersion(ExecutionEnvironment executionEnvironment, string tool, string command)
    {
        logger.PackageManagerExecutingCommand(tool, command, null);
        // Version probes run without a working directory, using the short timeout.
        var result = await commandExecutor.ExecuteCommand(new CommandRequest(string.Empty, command, executionEnvironment),
            new CommandExecutionTimeout(CommandExecutionTimeoutType.Short));
        if (result.Success)
        {
            return ToolVersionParser.ParseToolVersion(logger, tool, result.Output, VersionRegex);
        }

        logger.PackageManagerExecutingCommandFailed(tool, command, null);
        return string.Empty;
    }

    private Task<CommandResult> Run(string workingDirectory, string command)
    {
        logger.PackageManagerExecutingCommand(PackageManager, command, null);
        return commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, ExecutionEnvironment.Yarn));
    }
}
