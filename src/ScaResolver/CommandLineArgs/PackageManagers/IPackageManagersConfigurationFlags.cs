/*
 * Declares Python selection, one extra-parameters string per package manager, the Gradle scope and
 * module lists, and tool paths. AdditionalPackageManagerParameters can store a non-blank
 * parameters string into ScaResolverConfiguration.AdditionalScanArguments under its
 * DependencyType, and a blank one leaves nothing there.
 */
using System.Collections.Generic;
using ScaResolver.Configuration;

namespace ScaResolver.CommandLineArgs.PackageManagers;

/// <summary>
/// Flags of the package managers
/// </summary>
public interface IPackageManagersConfigurationFlags
{
    string PythonVersion { get; }
    /// <summary>
    /// Null when no Python package manager is chosen on the command line.
    /// </summary>
    PythonPackageManager? PythonPackageManager { get; }
    string BowerAdditionalParameters { get; }
    string ComposerAdditionalParameters { get; }
    string GradleAdditionalParameters { get; }
    string LernaAdditionalParameters { get; }
    string MavenAdditionalParameters { get; }
    string NpmAdditionalParameters { get; }
    string NugetAdditionalParameters { get; }
    string PipAdditionalParameters { get; }
    string SbtAdditionalParameters { get; }
    string YarnAdditionalParameters { get; }
    string IvyAdditionalParameters { get; }
    string CocoaPodsAdditionalParameters { get; }
    string PoetryAdditionalParameters { get; }
    string UvAdditionalParameters { get; }
    /// <summary>
    /// Each Gradle list comes from a comma-separated option in OfflineConfigurationFlags.
    /// </summary>
    IEnumerable<string> GradleDevDependenciesScopes { get; }
    IEnumerable<string> GradlePluginDependenciesScopes { get; }
    IEnumerable<string> GradleIncludeScopes { get; }
    IEnumerable<string> GradleExcludedScopes { get; }
    IEnumerable<string> GradleModulesToIgnore { get; }
    IEnumerable<string> GradleModulesToInclude { get; }
    string NugetCliPath { get; }
    string IvyReportTarget { get; }
    string IvyReportFilesDir { get; }
    string NetRcPath { get; }
}
