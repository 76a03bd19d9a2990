/*
 * Declares the per-scan options: identifiers, storage and download locations, dependency-scope
 * switches, archive extraction limits, Gradle scope lists, proxies, tool versions and feature
 * flags. Every property has a public setter, so any holder of the instance can change a value that
 * later readers will see.
 */
using System;
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

public interface IScanArguments
{
    Guid ProjectId { get; set; }
    Guid ScanId { get; set; }
    string TenantId { get; set; }
    string StoragePath { get; set; }
    ScanFilePattern ExcludePatterns { get; set; }
    bool IgnoreDevDependencies { get; set; }
    bool IgnoreTestDependencies { get; set; }
    bool IgnoreProvidedDependencies { get; set; }
    bool OverrideMavenCache { get; set; }
    bool ShouldResolveDependenciesLocally { get; set; }
    IDictionary<string, string> EnvironmentVariables { get; set; }
    bool ShouldUseHoistFlagWhenUseLerna { get; set; }
    bool ShouldResolvePartialResults { get; set; }
    /// <summary>
    /// A read-only dictionary keyed by project-relative path; entries can't be added through this
    /// type, so changes come from setting a whole new mapping.
    /// </summary>
    IReadOnlyDictionary<string, PythonVersion> ProjectRelativePathsToPythonVersionsMapping { get; set; }
    bool UseUvResolution { get; set; }
    IDictionary<DependencyType, string> AdditionalScanArguments { get; set; }
    ICollection<string> ExtractArchives { get; set; }
    ICollection<string> IncludeArchiveFiles { get; set; }
    bool IncludeExtensionlessArchives { get; set; }
    /// <summary>
    /// Nullable, so an unset depth (null) stays distinct from an explicit 0.
    /// </summary>
    int? ExtractDepth { get; set; }
    ICollection<string> GradleExcludedScopes {get; set;}
    ICollection<string> GradleIncludedScopes {get; set;}
    ICollection<string> GradleDevDependenciesScopes {get; set;}
    ICollection<string> GradleModulesToIgnore {get; set;}
    ICollection<string> GradlePluginDependenciesScopes { get; set; }
    ICollection<string> GradleModulesToInclude { get; set; }
    /// <summary>
    /// Keyed by ProxyType, so at most one proxy is held for each proxy type.
    /// </summary>
    IDictionary<ProxyType, Proxy> Proxies { get; set; }
    string PipDepTreeVersion { get; set; }
    string GraphvizVersion { get; set; }
    string NugetCliPath { get; set; }
    string IvyReportTarget { get; set; }
    string IvyReportFilesDir { get; set; }
    bool OverrideDefaultExcludePattern { get; set; }
    Uri ProjectDownloadUrl { get; set; }
    IDictionary<string, string> Headers { get; set; }
    int ScanTimeoutInSeconds { get; set; }
    bool UsingDeprecatedConfigurationIni { get; set; }
    string NetRcPath { get; set; }
    /// <summary>
    /// DateTime does not enforce UTC itself; the name is the only sign of the expected kind.
    /// </summary>
    DateTime RequestTimestampUtc { get; set; }
    IDictionary<string, ICollection<string>> AdditionalManifestPatterns { get; set; }
    /// <summary>
    /// Newtonsoft.Json skips this property and InternalExecutionId when serializing and
    /// deserializing, so both are lost on a JSON round trip and have to be set again afterwards.
    /// </summary>
    [JsonIgnore]
    bool UsingSandbox { get; set; }
    [JsonIgnore]
    string InternalExecutionId { get; set; }
    bool ParameterSanitization { get; set; }
    bool UseQuickAnalysis { get; set; }
    ProjectSettings ProjectSettings { get; set; }
    bool ReplaceWorkerProjectDownloadEnabled { get; set; }
    string ScanFilters { get; set; }
    bool DeltaScanOnPrem { get; set; }
    bool HasUserConfigurationFiles { get; set; }
    bool EnableSbomFirst { get; set; }
    string ProjectName { get; set; }
    string ScaResolverVersion { get; set; }
    bool SbomPackagesOnly { get; set; }
    bool SbomBinariesOnly { get; set; }
}
