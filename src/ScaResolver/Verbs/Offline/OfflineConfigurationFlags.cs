/*
 * Defines the offline verb's command-line options, which the CommandLine library parses into this
 * class by the names given on its properties. The class implements the scan, common, package
 * manager, report and SAST flag interfaces, so each group can be read through its own interface.
 * ResolverResultPath, ContainersResultPath, DisableDeltaScan, the SBOM options, DetectionTypes and
 * SastResultPath belong to none of those interfaces, so they are read only through this class.
 * Several long option names differ from their property names, such as logs-path for LogsDirectory
 * and images for ContainersImages.
 */
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.PackageManagers;
using ScaResolver.CommandLineArgs.Reports;
using ScaResolver.Configuration;

namespace ScaResolver.Verbs.Offline;

/// <summary>
/// Flags of the offline verb: resolves the dependencies locally and writes them to a file
/// </summary>
[Verb("offline", HelpText = "Resolves the dependencies of a folder locally and writes the results file")]
public class OfflineConfigurationFlags : IScanConfigurationFlags, ICommonConfigurationFlags, IPackageManagersConfigurationFlags,
    IReportsConfigurationFlags, ISastConfigurationFlags
{
    /// <summary>
    /// Backing field for PrivateDependencyType, needed because its setter stores the validated
    /// value instead of the raw one.
    /// </summary>
    private string _privateDependencyType;

    /// <summary>
    /// Required, so parsing fails when neither --scan-path nor -s is given.
    /// </summary>
    [Option('s', "scan-path", Required = true, HelpText = "Folder to scan")]
    public string ScanPath { get; set; }
    [Option('r', "resolver-result-path", HelpText = "Results file (or folder)")]
    public string ResolverResultPath { get; set; }
    [Option('e', "excludes", HelpText = "Exclude patterns")]
    public string ExcludePatterns { get; set; }
    [Option("override-default-excludes")]
    public bool OverrideDefaultExcludes { get; set; }
    [Option("ignore-dev-dependencies")]
    public bool IgnoreDevDependencies { get; set; }
    [Option("ignore-test-dependencies")]
    public bool IgnoreTestDependencies { get; set; }
    [Option("ignore-provided-dependencies")]
    public bool IgnoreProvidedDependencies { get; set; }
    [Option("override-maven-cache")]
    public bool OverrideMavenCache { get; set; }
    [Option("include-extensionless-archives")]
    public bool IncludeExtensionlessArchives { get; set; }
    /// <summary>
    /// Comma-separated, so extract-archives zip,jar yields the two items zip and jar.
    /// </summary>
    [Option("extract-archives", Separator = ',')]
    public IEnumerable<string> ExtractArchives { get; set; }
    /// <summary>
    /// Null when the option is not given, unlike the int options, which fall back to zero or their
    /// Default.
    /// </summary>
    [Option("extract-depth")]
    public int? ExtractDepth { get; set; }
    /// <summary>
    /// 60 minutes when the option is not given.
    /// </summary>
    [Option("resolver-timeout", Default = 60, HelpText = "Resolver timeout in minutes")]
    public int ResolverTimeoutMinutes { get; set; }
    [Option("include-archive-files", Separator = ',')]
    public IEnumerable<string> IncludeArchiveFiles { get; set; }
    /// <summary>
    /// An explicit implementation that converts the sequence to a new list on each read, and a null
    /// sequence stays null.
    /// </summary>
    ICollection<string> IScanConfigurationFlags.IncludeArchiveFiles => IncludeArchiveFiles?.ToList();
    [Option("private-dependency-type")]
    public string PrivateDependencyType
    {
        get => _privateDependencyType;
        // Fully qualified because the property's own name hides the PrivateDependencyType type.
        // Every assignment, the parser's included, stores whatever Validate returns.
        set => _privateDependencyType = CommandLineArgs.GeneralConfigurations.PrivateDependencyType.Validate(value);
    }
    [Option("private-dependency-name")]
    public string PrivateDependencyName { get; set; }
    [Option("private-dependency-version")]
    public string PrivateDependencyVersion { get; set; }
    /// <summary>
    /// The long name is scan-containers, not the property name.
    /// </summary>
    [Option("scan-containers")]
    public bool EnableContainerScan { get; set; }
    /// <summary>
    /// Comma-separated image names under the long name images.
    /// </summary>
    [Option("images", Separator = ',')]
    public IEnumerable<string> ContainersImages { get; set; }
    [Option("containers-images-cache-directory")]
    public string ContainersImagesCacheDirectory { get; set; }
    [Option("containers-result-path")]
    public string ContainersResultPath { get; set; }
    [Option('q', "quiet")]
    public bool IsQuiet { get; set; }
    [Option("log-level")]
    public string LogLevel { get; set; }
    [Option('n', "project-name")]
    public string ProjectName { get; set; }
    /// <summary>
    /// The option is logs-path although the property is LogsDirectory.
    /// </summary>
    [Option("logs-path")]
    public string LogsDirectory { get; set; }
    [Option("bypass-exitcode")]
    public bool BypassExitCode { get; set; }
    /// <summary>
    /// Space-separated rather than comma-separated, so several proxies follow a single --proxies
    /// flag.
    /// </summary>
    [Option("proxies", Separator = ' ')]
    public IEnumerable<string> Proxies { get; set; }
    [Option("break-on-manifest-failure")]
    public bool BreakOnManifestFailure { get; set; }
    [Option("disable-parameter-sanitization")]
    public bool DisableParameterSanitization { get; set; }
    [Option("python-version")]
    public string PythonVersion { get; set; }
    /// <summary>
    /// Given by enum member name, Pip or Uv, and null when not given.
    /// </summary>
    [Option("python-package-manager")]
    public PythonPackageManager? PythonPackageManager { get; set; }
    [Option("bower-parameters")]
    public string BowerAdditionalParameters { get; set; }
    [Option("composer-parameters")]
    public string ComposerAdditionalParameters { get; set; }
    [Option("gradle-parameters")]
    public string GradleAdditionalParameters { get; set; }
    [Option("lerna-parameters")]
    public string LernaAdditionalParameters { get; set; }
    [Option("maven-parameters")]
    public string MavenAdditionalParameters { get; set; }
    [Option("npm-parameters")]
    public string NpmAdditionalParameters { get; set; }
    [Option("nuget-parameters")]
    public string NugetAdditionalParameters { get; set; }
    [Option("pip-parameters")]
    public string PipAdditionalParameters { get; set; }
    [Option("sbt-parameters")]
    public string SbtAdditionalParameters { get; set; }
    [Option("yarn-parameters")]
    public string YarnAdditionalParameters { get; set; }
    [Option("ivy-parameters")]
    public string IvyAdditionalParameters { get; set; }
    [Option("cocoapods-parameters")]
    public string CocoaPodsAdditionalParameters { get; set; }
    [Option("poetry-parameters")]
    public string PoetryAdditionalParameters { get; set; }
    [Option("uv-parameters")]
    public string UvAdditionalParameters { get; set; }
    [Option("gradle-dev-dependencies-scopes", Separator = ',')]
    public IEnumerable<string> GradleDevDependenciesScopes { get; set; }
    [Option("gradle-plugin-dependencies-scopes", Separator = ',')]
    public IEnumerable<string> GradlePluginDependenciesScopes { get; set; }
    [Option("gradle-include-scopes", Separator = ',')]
    public IEnumerable<string> GradleIncludeScopes { get; set; }
    /// <summary>
    /// The option name gradle-exclude-scopes differs from the property GradleExcludedScopes.
    /// </summary>
    [Option("gradle-exclude-scopes", Separator = ',')]
    public IEnumerable<string> GradleExcludedScopes { get; set; }
    [Option("gradle-modules-to-ignore", Separator = ',')]
    public IEnumerable<string> GradleModulesToIgnore { get; set; }
    [Option("gradle-modules-to-include", Separator = ',')]
    public IEnumerable<string> GradleModulesToInclude { get; set; }
    [Option("nugetcli-path")]
    public string NugetCliPath { get; set; }
    [Option("ivy-report-target")]
    public string IvyReportTarget { get; set; }
    /// <summary>
    /// The option ivy-report-dir fills IvyReportFilesDir.
    /// </summary>
    [Option("ivy-report-dir")]
    public string IvyReportFilesDir { get; set; }
    [Option("netrc-path")]
    public string NetRcPath { get; set; }
    [Option("report-path")]
    public string ReportPath { get; set; }
    /// <summary>
    /// A comma-separated list parsed into ReportType enum values by name.
    /// </summary>
    [Option("report-type", Separator = ',')]
    public IEnumerable<ReportType> ReportType { get; set; }
    [Option("report-content", Separator = ',')]
    public IEnumerable<string> ReportContent { get; set; }
    [Option("report-extension", Separator = ',')]
    public IEnumerable<string> ReportExtension { get; set; }
    [Option("disable-delta-scan")]
    public bool DisableDeltaScan { get; set; }
    [Option("sbom-first")]
    public bool EnableSbomFirst { get; set; }
    [Option("sbom-output-name")]
    public string SbomOutputName { get; set; }
    [Option("sbom-output-path")]
    public string SbomOutputPath { get; set; }
    [Option("sbom-packages-only")]
    public bool SbomPackagesOnly { get; set; }
    [Option("sbom-binaries-only")]
    public bool SbomBinariesOnly { get; set; }
    /// <summary>
    /// A single nullable value, not a list, so only one detection type can be given.
    /// </summary>
    [Option("detection-types")]
    public DetectionType? DetectionTypes { get; set; }
    [Option("sast-server")]
    public string SastServer { get; set; }
    /// <summary>
    /// Like ResolverResultPath, this is read only through this class.
    /// </summary>
    [Option("sast-result-path")]
    public string SastResultPath { get; set; }
}
