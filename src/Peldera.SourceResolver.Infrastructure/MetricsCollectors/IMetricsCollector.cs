/*
 * Declares three metric collector contracts and a table of metric name strings. The execution-time
 * methods take the work as a Func<Task<T>> rather than a finished result, so an implementation can
 * start the delegate itself, measure around it and hand its T back through the returned task. The
 * four timing variants differ only in the labels they attach: none, manifest file and package
 * manager, those plus a fallback flag, or a caller-built dictionary. Counter and status methods
 * take values the caller has already computed. MetricNames holds the string constants that name
 * the metrics.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public interface IExecutionEnvironmentCollector
{
    /// <summary>
    /// Takes nine parameters that are all strings, so the compiler does not catch two arguments
    /// passed in the wrong order.
    /// </summary>
    void CollectExecutionEnvironmentMetrics(string packageManager, string packageManagerVersion, string additionalTool,
                                            string additionalToolVersion, string language, string languageVersion,
                                            string languageVersionDefault, string languageVersionConfiguration,
                                            string languageVersionNumber);
}

public interface IExecutionTimeCollector
{
    /// <summary>
    /// The caller passes work that has not been started yet, and the returned Task&lt;T&gt; carries
    /// that work's result.
    /// </summary>
    Task<T> CollectExecutionTimeAsync<T>(Func<Task<T>> method, string metricName);

    
    Task<T> CollectExecutionTimeForManifestFileAsync<T>(Func<Task<T>> method, string metricName, string manifestFile,
                                                        string packageManager);

    /// <summary>
    /// isFallback defaults to false, so leaving it out is the same as passing false.
    /// </summary>
    Task<T> CollectExecutionTimeForManifestFileByFlowAsync<T>(Func<Task<T>> method, string metricName,
                                                              string manifestFile, string packageManager,
                                                              bool isFallback = false);

    /// <summary>
    /// The labels come as a caller-built dictionary rather than fixed parameters, so any set of
    /// key/value pairs can be attached.
    /// </summary>
    Task<T> CollectExecutionTimeForPackageManagerAsync<T>(Func<Task<T>> method, string metricName,
                                                          Dictionary<string, string> dimensions);
}

public interface IResultsDataCollector
{
    void CollectSimpleCounter(string metricName, int value);

    /// <summary>
    /// Works like CollectSimpleCounter with a manifest file and package manager added; value sits
    /// between those two in the parameter order.
    /// </summary>
    void CollectCounterForManifestFile(string metricName, string manifestFile, int value, string packageManager);

    /// <summary>
    /// status and message are free-form strings, and no enum limits the status values at this
    /// interface.
    /// </summary>
    void CollectResultStatusForManifestFile(string metricName, string manifestFile, string status, string message,
                                            string packageManager);
}

/// <summary>
/// Several values differ from their field names; for example, ProjectScanTime is "ScanTime" and
/// DependenciesFound is "DepsFound". The value, not the identifier, is the string a collector
/// receives, so changing a value renames that metric everywhere the constant is used.
/// </summary>
public static class MetricNames
{
    public const string ProjectScanTime = "ScanTime";
    public const string FolderAnalyzerTime = "FolderAnalyzer";
    public const string DeltaScanAnalyzerExecutionTime = "DeltaScanAnalyzerExecutionTime";
    public const string ResolveOptionsAnalyzerTime = "DependencyResolveOptionsAnalyzer";
    public const string PackageManagerResolveOptionsAnalyzerTime = "ResolveOptionsAnalyzerPM";
    public const string DependencyResolverTime = "DependencyResolver";
    public const string TimeoutError = "TimeoutError";
    public const string GeneralError = "GeneralError";
    public const string PackageManagerError = "ErrorInPM";
    public const string ManifestFileResolverStatus = "ManifestFileResolverStatus";
    public const string ManifestFilesFound = "ManifestFilesFound";
    public const string ManifestFilesIgnored = "ManifestFilesIgnored";
    public const string ManifestFilesWithResults = "ManifestFilesWithResults";
    public const string ManifestFilesWithoutResults = "ManifestFilesWithoutResults";
    public const string DependenciesFound = "DepsFound";
    public const string DirectDependenciesFromManifestFile = "DirectDepsFromManifestFile";
    public const string TransitiveDependenciesFromManifestFile = "TransitiveDepsFromManifestFile";
    public const string DependenciesFromManifestFile = "DepsFromManifestFile";
    public const string DevDependenciesFromManifestFile = "DevDepsFromManifestFile";
    public const string PluginDependenciesFromManifestFile = "PluginDepsFromManifestFile";
    public const string TestDependenciesFromManifestFile = "TestDepsFromManifestFile";
    public const string ProvidedDependenciesFromManifestFile = "ProvidedDepsFromManifestFile";
    public const string PrivateDependenciesFromManifestFile = "PrivateDepsFromManifestFile";
    public const string ExpectedExecutionTime = "ExpectedExecutionTime";
    /// <summary>
    /// The field name speaks of initializing, but the value names starting a package manager
    /// container.
    /// </summary>
    public const string ElapsedTimeToInitialize = "ElapsedTimeStartingPackageManagerContainer";
    public const string DeltaScan = "DeltaScan";
    public const string DeltaScanElapsedTime = "DeltaScanElapsedTime";
    public const string DeltaScanPackageManager = "DeltaScanPackageManager";
    public const string DeltaScanPackageManagerElapsedTime = "DeltaScanPackageManagerElapsedTime";
    public const string ExecutionEnvironment = "ExecutionEnvironment";
    public const string ArchiveExtraction = "ArchiveExtraction";

    public const string GetExecutionEnvironmentDuration = "GetExecutionEnvironmentDuration";
    public const string GetExecutionEnvironmentDownloadSize = "GetExecutionEnvironmentDownloadSize";
}
