/*
 * Holds each configuration value as a settable property that a verb's flags fill. Every collection
 * starts empty, so readers can enumerate it without a null check unless a caller assigns null.
 * Strings start null, bools false, ints zero and nullable values null.
 * ScaResolverConfigurationExtensions fills the dictionaries and replaces entries by key.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using ScaAppClient.ServiceClients.ReportExporter.Enums;

namespace ScaResolver.Configuration;

/// <summary>
/// The configuration a verb's flags fill (also used as the configuration file's defaults)
/// </summary>
public class ScaResolverConfiguration : IScaResolverConfiguration
{
    /// <summary>
    /// Defaults to Offline, the enum's only member and its zero value.
    /// </summary>
    public ExecutionMode Mode { get; set; }
    public List<string> Errors { get; set; } = new();
    public string ScanPath { get; set; }
    public string ExcludePatterns { get; set; }
    public bool OverrideDefaultExcludes { get; set; }
    public bool IgnoreDevDependencies { get; set; }
    public bool IgnoreTestDependencies { get; set; }
    public bool IgnoreProvidedDependencies { get; set; }
    public bool OverrideMavenCache { get; set; }
    public bool IncludeExtensionlessArchives { get; set; }
    public ICollection<string> ExtractArchives { get; set; } = new List<string>();
    /// <summary>
    /// Null means no depth was given.
    /// </summary>
    public int? ExtractDepth { get; set; }
    /// <summary>
    /// Zero unless set, because the offline option's default of 60 reaches this property only when
    /// copied from the flags.
    /// </summary>
    public int ResolverTimeoutMinutes { get; set; }
    public ICollection<string> IncludeArchiveFiles { get; set; } = new List<string>();
    public string PrivateDependencyType { get; set; }
    public string PrivateDependencyName { get; set; }
    public string PrivateDependencyVersion { get; set; }
    public bool EnableContainerScan { get; set; }
    public ICollection<string> ContainersImages { get; set; } = new List<string>();
    public string ContainersImagesCacheDirectory { get; set; }
    /// <summary>
    /// Named Quiet here while the flags use IsQuiet, and it is not part of
    /// IScaResolverConfiguration.
    /// </summary>
    public bool Quiet { get; set; }
    public string LogLevel { get; set; }
    public string ProjectName { get; set; }
    public string LogsDirectory { get; set; }
    public bool BypassExitCode { get; set; }
    /// <summary>
    /// Holds one proxy per ProxyType, and ProxiesParameters overwrites an existing entry of the
    /// same type.
    /// </summary>
    public IDictionary<ProxyType, Proxy> Proxies { get; set; } = new Dictionary<ProxyType, Proxy>();
    public bool BreakOnManifestFailure { get; set; }
    public bool DisableParameterSanitization { get; set; }
    public string PythonVersion { get; set; }
    public PythonPackageManager? PythonPackageManager { get; set; }
    /// <summary>
    /// Holds one extra-parameters string per DependencyType, which
    /// AdditionalPackageManagerParameters writes only for non-blank values.
    /// </summary>
    public IDictionary<DependencyType, string> AdditionalScanArguments { get; set; } = new Dictionary<DependencyType, string>();
    public ICollection<string> GradleDevDependenciesScopes { get; set; } = new List<string>();
    public ICollection<string> GradlePluginDependenciesScopes { get; set; } = new List<string>();
    public ICollection<string> GradleIncludeScopes { get; set; } = new List<string>();
    public ICollection<string> GradleExcludedScopes { get; set; } = new List<string>();
    public ICollection<string> GradleModulesToIgnore { get; set; } = new List<string>();
    public ICollection<string> GradleModulesToInclude { get; set; } = new List<string>();
    public string NugetCliPath { get; set; }
    public string PipDepTreeVersion { get; set; }
    public string GraphvizVersion { get; set; }
    public string IvyReportTarget { get; set; }
    public string IvyReportFilesDir { get; set; }
    public string NetRcPath { get; set; }
    /// <summary>
    /// Maps a key to its manifest patterns, and AdditionalPackageManagerManifestPatterns replaces a
    /// key's whole collection rather than merging into it.
    /// </summary>
    public IDictionary<string, ICollection<string>> AdditionalManifestPatterns { get; set; } = new Dictionary<string, ICollection<string>>();
    public string ReportPath { get; set; }
    /// <summary>
    /// A List, while the report flags expose ReportType as a sequence, so filling this needs a
    /// conversion.
    /// </summary>
    public List<ReportType> ReportType { get; set; } = new();
    public List<string> ReportContent { get; set; } = new();
    public List<string> ReportExtension { get; set; } = new();
    public int ScanReportMaxRetries { get; set; }
    public int ScanReportWaitForFinishDelayInSeconds { get; set; }
    public string ResolverResultPath { get; set; }
    public bool DisableDeltaScan { get; set; }
    public bool EnableSbomFirst { get; set; }
    public string SbomOutputName { get; set; }
    public string SbomOutputPath { get; set; }
    public bool SbomPackagesOnly { get; set; }
    public bool SbomBinariesOnly { get; set; }
    public DetectionType? DetectionTypes { get; set; }
    public string ContainersResultPath { get; set; }
    public string SastServer { get; set; }
    public string SastResultPath { get; set; }
}
