/*
 * Declares what to scan and exclude, archive extraction, dependency filtering, the private
 * dependency and container options.
 */
using System.Collections.Generic;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

/// <summary>
/// Flags of the scan settings
/// </summary>
public interface IScanConfigurationFlags
{
    string ScanPath { get; }
    string ExcludePatterns { get; }
    bool OverrideDefaultExcludes { get; }
    bool IgnoreDevDependencies { get; }
    bool IgnoreTestDependencies { get; }
    bool IgnoreProvidedDependencies { get; }
    bool OverrideMavenCache { get; }
    bool IncludeExtensionlessArchives { get; }
    IEnumerable<string> ExtractArchives { get; }
    /// <summary>
    /// Null when the option is not given.
    /// </summary>
    int? ExtractDepth { get; }
    int ResolverTimeoutMinutes { get; }
    /// <summary>
    /// A collection rather than a sequence, which OfflineConfigurationFlags builds as a new list
    /// from its sequence option on each read.
    /// </summary>
    ICollection<string> IncludeArchiveFiles { get; }
    string PrivateDependencyType { get; }
    string PrivateDependencyName { get; }
    string PrivateDependencyVersion { get; }
    bool EnableContainerScan { get; }
    IEnumerable<string> ContainersImages { get; }
    string ContainersImagesCacheDirectory { get; }
}
