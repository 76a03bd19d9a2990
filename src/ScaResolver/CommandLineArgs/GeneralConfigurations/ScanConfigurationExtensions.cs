/*
 * Builds the scanning part of the configuration from the flags and the configuration file. It
 * makes the scan path absolute, merges the exclude and ignore switches with the file's values, and
 * normalises the archive extensions. Helper methods then pick the archive file list, check that
 * the three private dependency values appear together, and check the container flags. The checks
 * throw ArgumentException on invalid combinations. The package manager handler later reads the
 * ScanPath assigned here.
 */
using System;
using System.IO;
using System.Linq;
using ScaResolver.Configuration;
using ScaResolver.Utils;
using Peldera.Infra;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

/// <summary>
/// Extensions to ScanConfigurationFlags implying it can handle common configurations
/// </summary>
public static class ScanConfigurationExtensions
{
    /// <summary>
    /// Handles all the scan flags and populating the configurations accordingly
    /// </summary>
    /// <param name="flags"></param>
    /// <param name="configurationsToBePopulated"></param>
    /// <param name="configurationFile"></param>
    public static void HandleScanConfigurationFlags(this IScanConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated, IScaResolverConfiguration configurationFile)
    {
        // GetFullPath resolves a relative path against the current working directory and throws
        // for a null or empty path.
        configurationsToBePopulated.ScanPath = Path.GetFullPath(flags.ScanPath);
        configurationsToBePopulated.ExcludePatterns = flags.ExcludePatterns.Or(configurationFile.ExcludePatterns, null);
        configurationsToBePopulated.OverrideDefaultExcludes =
            flags.OverrideDefaultExcludes.Or(configurationFile.OverrideDefaultExcludes, false);
        configurationsToBePopulated.IgnoreDevDependencies =
            flags.IgnoreDevDependencies.Or(configurationFile.IgnoreDevDependencies, false);
        configurationsToBePopulated.IgnoreTestDependencies =
            flags.IgnoreTestDependencies.Or(configurationFile.IgnoreTestDependencies, false);
        configurationsToBePopulated.IgnoreProvidedDependencies =
            flags.IgnoreProvidedDependencies.Or(configurationFile.IgnoreProvidedDependencies, false);
        configurationsToBePopulated.OverrideMavenCache = flags.OverrideMavenCache.Or(configurationFile.OverrideMavenCache, false);
        configurationsToBePopulated.IncludeExtensionlessArchives =
            flags.IncludeExtensionlessArchives.Or(configurationFile.IncludeExtensionlessArchives, false);

        // Leading dots are stripped, so .zip and zip both become zip. TrimStart removes every
        // leading dot, so ..zip also becomes zip.
        configurationsToBePopulated.ExtractArchives = flags.ExtractArchives.Trim().EmptyIfNull()
            .Select(extension => extension.StartsWith(".") ? extension.TrimStart('.') : extension).ToList();
        // The extract depth and the resolver timeout come only from the flags.
        configurationsToBePopulated.ExtractDepth = flags.ExtractDepth;
        configurationsToBePopulated.ResolverTimeoutMinutes = flags.ResolverTimeoutMinutes;
        
        PopulateIncludeArchiveFiles(flags, configurationsToBePopulated, configurationFile);
        PopulatePrivateValues(flags, configurationsToBePopulated, configurationFile);
        PopulateContainersValues(flags, configurationsToBePopulated);
        // The merged cache directory passes through ThrowIfNull, which makes it required.
        configurationsToBePopulated.ContainersImagesCacheDirectory =
            flags.ContainersImagesCacheDirectory.Or(configurationFile.ContainersImagesCacheDirectory, null).ThrowIfNull(nameof(configurationFile.ContainersImagesCacheDirectory));
    }

    /// <summary>
    /// When archive files are given as flags, they replace the file's list entirely. The file's
    /// list is parsed only when the flag list is null or empty.
    /// </summary>
    private static void PopulateIncludeArchiveFiles(IScanConfigurationFlags flags, ScaResolverConfiguration configurationsToBePopulated, IScaResolverConfiguration configurationFile)
    {
        if (flags.IncludeArchiveFiles != null && flags.IncludeArchiveFiles.Count > 0)
        {
            configurationsToBePopulated.IncludeArchiveFiles = IncludeArchiveFilesParser.Parse(flags.IncludeArchiveFiles);
        }
        else
        {
            configurationsToBePopulated.IncludeArchiveFiles = IncludeArchiveFilesParser.Parse(configurationFile.IncludeArchiveFiles);
        }
    }

    private static void PopulatePrivateValues(IScanConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated, IMultiSourceConfiguration configurationFile)
    {
        var type = flags.PrivateDependencyType.Or(configurationFile.PrivateDependencyType, null);
        var name = flags.PrivateDependencyName.Or(configurationFile.PrivateDependencyName, null);
        var version = flags.PrivateDependencyVersion.Or(configurationFile.PrivateDependencyVersion, null);

        // The three values must be all present or all absent. For example, with the type Npm and a
        // name set but a blank version, both atLeastOneNotNull and atLeastOneNull are true, so the
        // call throws.
        var atLeastOneNotNull = !string.IsNullOrWhiteSpace(type) || !string.IsNullOrWhiteSpace(name) || !string.IsNullOrWhiteSpace(version);
        var atLeastOneNull = string.IsNullOrWhiteSpace(type) || string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(version);
        
        if(  atLeastOneNotNull && atLeastOneNull)
        {
            throw new ArgumentException("Invalid combination of flags, when any of the flags --private-dependency-type, --private-dependency-name or --private-dependency-version is set, the other flags are mandatory");
        }

        // Only null is replaced by an empty string. Whitespace-only values, which the check above
        // treated as absent, are stored as they are.
        configurationsToBePopulated.PrivateDependencyType = type ?? string.Empty;
        configurationsToBePopulated.PrivateDependencyName = name ?? string.Empty;
        configurationsToBePopulated.PrivateDependencyVersion = version ?? string.Empty;
    }

    private static void PopulateContainersValues(IScanConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated)
    {
        var enabled = flags.EnableContainerScan;
        var images = flags.ContainersImages.Trim().EmptyIfNull().ToList();

        // Images given without --scan-containers are rejected, but enabling container scanning
        // with no images listed is allowed.
        if (!enabled && images.Count > 0)
        {
            throw new ArgumentException("Invalid combination of flags, when the flag --images is set, the flag --scan-containers is mandatory");
        }

        configurationsToBePopulated.EnableContainerScan = enabled;
        configurationsToBePopulated.ContainersImages = images;
    }

    
}
