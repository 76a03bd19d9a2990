/*
 * Declares a read-only view of the configuration, with the three private dependency values split
 * into IMultiSourceConfiguration. ScaResolverConfiguration implements it, and
 * HandleSastConfiguration reads the configuration file's SastServer through it. Values that
 * ScaResolverConfiguration holds but this interface lacks, such as ExtractArchives, Proxies,
 * AdditionalScanArguments and the Gradle scope lists, cannot be read by code that holds only this
 * view.
 */
using System.Collections.Generic;
using ScaAppClient.ServiceClients.ReportExporter.Enums;

namespace ScaResolver.Configuration;

/// <summary>
/// Values that can come from more than one source (flags or the configuration file)
/// </summary>
public interface IMultiSourceConfiguration
{
    /// <summary>
    /// Kept apart so code that needs only the private dependency values can take this smaller
    /// interface.
    /// </summary>
    string PrivateDependencyType { get; }
    string PrivateDependencyName { get; }
    string PrivateDependencyVersion { get; }
}

/// <summary>
/// The Sca Resolver configuration (the configuration file and the one the flags fill)
/// </summary>
public interface IScaResolverConfiguration : IMultiSourceConfiguration
{
    ExecutionMode Mode { get; }
    /// <summary>
    /// A mutable List, so holders of this otherwise read-only view can still add errors.
    /// </summary>
    List<string> Errors { get; }
    string ScanPath { get; }
    string ExcludePatterns { get; }
    bool OverrideDefaultExcludes { get; }
    bool IgnoreDevDependencies { get; }
    bool IgnoreTestDependencies { get; }
    bool IgnoreProvidedDependencies { get; }
    bool OverrideMavenCache { get; }
    bool IncludeExtensionlessArchives { get; }
    ICollection<string> IncludeArchiveFiles { get; }
    string ContainersImagesCacheDirectory { get; }
    string LogLevel { get; }
    string ProjectName { get; }
    string LogsDirectory { get; }
    bool BypassExitCode { get; }
    bool BreakOnManifestFailure { get; }
    bool DisableParameterSanitization { get; }
    string PythonVersion { get; }
    PythonPackageManager? PythonPackageManager { get; }
    string NugetCliPath { get; }
    string PipDepTreeVersion { get; }
    string GraphvizVersion { get; }
    string NetRcPath { get; }
    IDictionary<string, ICollection<string>> AdditionalManifestPatterns { get; }
    string ReportPath { get; }
    List<ReportType> ReportType { get; }
    int ScanReportMaxRetries { get; }
    int ScanReportWaitForFinishDelayInSeconds { get; }
    string ResolverResultPath { get; }
    bool DisableDeltaScan { get; }
    bool EnableSbomFirst { get; }
    string SbomOutputName { get; }
    string SbomOutputPath { get; }
    bool SbomPackagesOnly { get; }
    bool SbomBinariesOnly { get; }
    /// <summary>
    /// Null when no detection type is set.
    /// </summary>
    DetectionType? DetectionTypes { get; }
    string ContainersResultPath { get; }
    string SastServer { get; }
    string SastResultPath { get; }
}
