/*
 * Builds the offline-mode configuration, with command-line flags overriding configuration-file
 * values, and turns report locations into absolute JSON file paths. HandleConfigurationFlags fills
 * a new configuration through the shared flag handlers. It then settles the SBOM options and the
 * dependency, container and static-analysis result paths. The path helpers resolve relative paths
 * against the working directory and create missing folders. When given a folder, they name a file
 * from the project name, the report type and the local time to the millisecond.
 */
using Peldera.Infra;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.PackageManagers;
using ScaResolver.CommandLineArgs.Reports;
using ScaResolver.Configuration;
using ScaResolver.Utils;
using System;
using System.IO;


namespace ScaResolver.Verbs.Offline
{
    public static class OfflineExecutionModeExtensions
    {
        /// <summary>
        /// Or takes the flag unless it is null or equals its default (false where false is passed),
        /// and otherwise takes the file value. Throws ArgumentException when a required result path
        /// resolves to blank.
        /// </summary>
        public static ScaResolverConfiguration HandleConfigurationFlags(this OfflineConfigurationFlags flags, IScaResolverConfiguration configurationFile)
        {
            var scaResolverConfiguration = new ScaResolverConfiguration
            {
                Mode = ExecutionMode.Offline,
                Errors = configurationFile.Errors
            };

            // These calls must come first, because the checks below read EnableContainerScan and
            // SastServer, which this method does not set itself.
            flags.HandleSastConfiguration(scaResolverConfiguration, configurationFile);
            flags.HandleScanConfigurationFlags(scaResolverConfiguration, configurationFile);
            flags.HandleCommonConfigurationFlags(scaResolverConfiguration, configurationFile);
            flags.HandlePackageManagersConfigurationFlags(scaResolverConfiguration, configurationFile, new FileSystem());
            flags.HandleReportsConfigurationFlags(scaResolverConfiguration, configurationFile);
            scaResolverConfiguration.ResolverResultPath = flags.ResolverResultPath.Or(configurationFile.ResolverResultPath).AdjustResultsPath(flags.ProjectName, "sca").ThrowIfNull(nameof(ScaResolverConfiguration.ResolverResultPath));
            scaResolverConfiguration.DisableDeltaScan = flags.DisableDeltaScan.Or(configurationFile.DisableDeltaScan, false);
            scaResolverConfiguration.EnableSbomFirst = flags.EnableSbomFirst.Or(configurationFile.EnableSbomFirst, false);

            if (scaResolverConfiguration.EnableSbomFirst)
            {
                scaResolverConfiguration.SbomOutputName = flags.SbomOutputName.Or(configurationFile.SbomOutputName);
                scaResolverConfiguration.SbomOutputPath = flags.SbomOutputPath.Or(configurationFile.SbomOutputPath);
                scaResolverConfiguration.SbomPackagesOnly = flags.SbomPackagesOnly.Or(configurationFile.SbomPackagesOnly, false);
                scaResolverConfiguration.SbomBinariesOnly = flags.SbomBinariesOnly.Or(configurationFile.SbomBinariesOnly, false);
                scaResolverConfiguration.DetectionTypes = flags.DetectionTypes.Or(configurationFile.DetectionTypes);

                // Detection types replace the two only-flags. Setting both is rejected; after
                // that, Manifest means packages only, Binary means binaries only, and any other
                // value leaves both false.
                if (scaResolverConfiguration.DetectionTypes != null)
                {
                    if (scaResolverConfiguration.SbomPackagesOnly || scaResolverConfiguration.SbomBinariesOnly)
                    {
                        throw new ArgumentException("--detection-types cannot be combined with --sbom-packages-only or --sbom-binaries-only. Use --detection-types only.");
                    }

                    scaResolverConfiguration.SbomPackagesOnly = scaResolverConfiguration.DetectionTypes == DetectionType.Manifest;
                    scaResolverConfiguration.SbomBinariesOnly = scaResolverConfiguration.DetectionTypes == DetectionType.Binary;
                }
            }

            if (scaResolverConfiguration.EnableContainerScan)
            {
                // With no container path in the flags or the file, the container report sits
                // beside the dependency report. For example, resolver path out/r.json and project
                // App give out/App-containers-<timestamp>.json.
                scaResolverConfiguration.ContainersResultPath = flags.ContainersResultPath == null && configurationFile.ContainersResultPath == null ? flags.ResolverResultPath.Or(configurationFile.ResolverResultPath).AdjustContainersResultsPath(flags.ProjectName, "containers") : flags.ContainersResultPath.Or(configurationFile.ContainersResultPath).AdjustResultsPath(flags.ProjectName, "containers");
            }

            if (!scaResolverConfiguration.SastServer.IsNullOrEmpty())
            {

                scaResolverConfiguration.SastResultPath = flags.SastResultPath.Or(configurationFile.SastResultPath).AdjustResultsPath(flags.ProjectName, "sast").ThrowIfNull(nameof(ScaResolverConfiguration.SastResultPath));
            }

            return scaResolverConfiguration;
        }

        private static string AdjustResultsPath(this string path, string projectName, string type)
        {
            if (path.IsNullOrWhitespace())
            {
                return null;
            }

            path = Path.GetFullPath(path);

            // Any path containing .json anywhere is taken as a file name, and only its parent
            // folder is created.
            if (path.Contains(".json"))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);
                return path;
            }

            // IsDirectory creates a folder at the path before testing it, so a path without .json
            // becomes a directory with a generated file name inside it.
            if (!IsDirectory(path))
            {
                return path;
            }

            // Example: project App and type sca give App-sca-yyyyMMdd-HHmmssfff.json, in local
            // time.
            var fileName = $"{projectName ?? "project-name"}-{type}-{DateTime.Now:yyyyMMdd-HHmmssfff}.json";

            return Path.Combine(path, fileName);
        }

        private static string AdjustContainersResultsPath(this string path, string projectName, string type)
        {
            if (path.IsNullOrWhitespace())
            {
                return null;
            }

            path = Path.GetFullPath(path);

            var directory = Path.GetDirectoryName(path);
            var fileName = $"{projectName ?? "project-name"}-{type}-{DateTime.Now:yyyyMMdd-HHmmssfff}.json";

            // A path ending in .json keeps only its folder and gets the generated name in place of
            // its own. Any other path is first created as a folder by IsDirectory.
            if (path.EndsWith(".json") || !IsDirectory(path))
            {
                return Path.Combine(directory, fileName);
            }

            return Path.Combine(path, fileName);
        }

        private static bool IsDirectory(string path)
        {
            Directory.CreateDirectory(path);

            return (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
        }
    }

}
