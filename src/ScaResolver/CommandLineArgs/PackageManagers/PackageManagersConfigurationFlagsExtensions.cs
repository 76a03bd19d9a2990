/*
 * Fills the package manager part of the configuration from the flags, the configuration file and
 * the contents of the scan folder, and warns about UV parameters that would have no effect.
 * HandlePackageManagersConfigurationFlags reads ScanPath, which the scan flag handler assigns, so
 * the scan settings must be handled first. It also rebuilds the per-manager parameter and manifest
 * dictionaries from scratch on every call. WarnIfUvParametersWithoutUvPackageManager reads the
 * package manager and the UvPip entry written by that handler, so it only has something to check
 * after that call.
 */
using ScaResolver.Configuration;
using Peldera.Infra;
using ScaResolver.Utils;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Logging.Abstractions.Interfaces;
namespace ScaResolver.CommandLineArgs.PackageManagers;

/// <summary>
/// Extensions to PackageManagerConfigurationFlags implying it can handle package manager configurations
/// </summary>
public static class PackageManagersConfigurationFlagsExtensions
{
    /// <summary>
    /// If --uv-parameters was supplied but UV is not the active package manager, log a warning so the user knows the parameters will be ignored.
    /// </summary>
    public static void WarnIfUvParametersWithoutUvPackageManager(this ScaResolverConfiguration configuration, IExtendedLogger logger)
    {
        // When UV is the chosen manager there is nothing to warn about. A null manager is compared
        // as the enum's default value.
        if (configuration.PythonPackageManager.GetValueOrDefault() == PythonPackageManager.Uv)
            return;

        if (configuration.AdditionalScanArguments is null)
            return;

        // The UV flag is stored under DependencyType.UvPip, so that is the only entry looked up.
        if (!configuration.AdditionalScanArguments.TryGetValue(DependencyType.UvPip, out var uvParameters))
            return;

        // An empty or whitespace-only value counts as not supplied and produces no warning.
        if (string.IsNullOrWhiteSpace(uvParameters))
            return;

        logger.Warning($"--uv-parameters was provided but will be ignored because --python-package-manager is {configuration.PythonPackageManager.GetValueOrDefault()}. Set --python-package-manager UV to resolve dependencies with the UV package manager.");
    }

    /// <summary>
    /// Handles all the package manager flags and populating the configurations accordingly
    /// </summary>
    /// <param name="flags"></param>
    /// <param name="configurationsToBePopulated"></param>
    /// <param name="configurationFile"></param>
    /// <param name="fileSystem"></param>
    public static void HandlePackageManagersConfigurationFlags(this IPackageManagersConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated, IScaResolverConfiguration configurationFile, IFileSystem fileSystem)
    {
        // Each Or call receives the file's value as a further candidate. For the package manager,
        // the chain also offers Pip as a final candidate.
        configurationsToBePopulated.PythonVersion = flags.PythonVersion.Or(configurationFile.PythonVersion, null);
        configurationsToBePopulated.PythonPackageManager = flags.PythonPackageManager.Or(configurationFile.PythonPackageManager, null)
            .Or(PythonPackageManager.Pip, null);

        // A fresh dictionary discards entries from any earlier call. Each manager's flag is then
        // added under its own DependencyType key.
        configurationsToBePopulated.AdditionalScanArguments = new Dictionary<DependencyType, string>();
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.BowerAdditionalParameters, DependencyType.Bower);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.ComposerAdditionalParameters, DependencyType.Composer);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.GradleAdditionalParameters, DependencyType.Gradle);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.LernaAdditionalParameters, DependencyType.Lerna);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.MavenAdditionalParameters, DependencyType.Maven);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.NpmAdditionalParameters, DependencyType.Npm);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.NugetAdditionalParameters, DependencyType.Nuget);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.PipAdditionalParameters, DependencyType.Pip);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.SbtAdditionalParameters, DependencyType.Sbt);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.YarnAdditionalParameters, DependencyType.Yarn);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.IvyAdditionalParameters, DependencyType.Ivy);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.CocoaPodsAdditionalParameters, DependencyType.CocoaPods);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.PoetryAdditionalParameters, DependencyType.Poetry);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.UvAdditionalParameters, DependencyType.UvPip);

        // Gradle scope and module lists come only from the flags; the configuration file is not
        // consulted.
        configurationsToBePopulated.GradleDevDependenciesScopes = flags.GradleDevDependenciesScopes.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradlePluginDependenciesScopes = flags.GradlePluginDependenciesScopes.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradleIncludeScopes = flags.GradleIncludeScopes.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradleExcludedScopes = flags.GradleExcludedScopes.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradleModulesToIgnore = flags.GradleModulesToIgnore.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradleModulesToInclude = flags.GradleModulesToInclude.Trim().EmptyIfNull().ToList();
        // C# evaluates arguments before the call, so LookupNugetCli searches the scan folder even
        // when a flag or file path exists. It relies on ScanPath having been set already.
        configurationsToBePopulated.NugetCliPath = flags.NugetCliPath.Or(configurationFile.NugetCliPath, null)
            .Or(LookupNugetCli(configurationsToBePopulated.ScanPath!, fileSystem), null);
        // The pipdeptree and Graphviz versions have no flag and are copied straight from the file.
        configurationsToBePopulated.PipDepTreeVersion = configurationFile.PipDepTreeVersion;
        configurationsToBePopulated.GraphvizVersion = configurationFile.GraphvizVersion;
        SetupIvyFlags(flags, configurationsToBePopulated);
        configurationsToBePopulated.NetRcPath = flags.NetRcPath.Or(configurationFile.NetRcPath, null);
        // The manifest pattern dictionary is recreated as well, then filled only from the file's
        // patterns.
        configurationsToBePopulated.AdditionalManifestPatterns = new Dictionary<string, ICollection<string>>();
        configurationsToBePopulated.AdditionalPackageManagerManifestPatterns(configurationFile.AdditionalManifestPatterns);
    }

    private static void SetupIvyFlags(IPackageManagersConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated)
    {
        // Supplying either Ivy flag makes both of them required, because each one passes through
        // ThrowIfNull. With neither flag, the Ivy values on the configuration are left untouched.
        if (!flags.IvyReportTarget.IsNullOrEmpty() || !flags.IvyReportFilesDir.IsNullOrEmpty())
        {
            configurationsToBePopulated.IvyReportTarget = flags.IvyReportTarget.ThrowIfNull(nameof(flags.IvyReportTarget));
            configurationsToBePopulated.IvyReportFilesDir = flags.IvyReportFilesDir.ThrowIfNull(nameof(flags.IvyReportFilesDir));
        }
    }

    /// <summary>
    /// Returns the first *.exe path whose file name is nuget.exe in any casing, so NuGet.EXE also
    /// matches. Returns an empty string when no such file is found.
    /// </summary>
    private static string LookupNugetCli(string scanPath, IFileSystem fileSystem)
    {
        scanPath.ThrowIfNull("ScanPath");
        foreach (var file in fileSystem.EnumerateFiles(scanPath, "*.exe"))
        {
            // GetFileName returns null only for null input, and the fallback keeps Equals from
            // being called on null.
            var fileName = Path.GetFileName(file) ?? string.Empty;
            if (fileName.Equals("nuget.exe", StringComparison.InvariantCultureIgnoreCase))
                return file;
        }

        return string.Empty;
    }
}
