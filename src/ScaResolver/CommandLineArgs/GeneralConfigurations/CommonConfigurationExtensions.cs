/*
 * Merges the general flags with the configuration file. The quiet switch and the proxies come only
 * from the flags. The log level and three boolean switches are merged with the file's values
 * through Or, and the booleans are given false as a further candidate. The project name and the
 * logs directory are merged the same way, then passed through ThrowIfNull, which makes both of
 * them required.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

/// <summary>
/// Extensions to CommonConfigurationFlags implying it can handle common configurations
/// </summary>
public static class CommonConfigurationExtensions
{
    /// <summary>
    /// Handles all the common flags and populating the configurations accordingly
    /// </summary>
    /// <param name="flags"></param>
    /// <param name="configurationsToBePopulated"></param>
    /// <param name="configurationFile"></param>
    public static void HandleCommonConfigurationFlags(this ICommonConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated, IScaResolverConfiguration configurationFile)
    {
        configurationsToBePopulated.Quiet = flags.IsQuiet;
        configurationsToBePopulated.LogLevel =
            flags.LogLevel.Or(configurationFile.LogLevel, null);
        configurationsToBePopulated.ProjectName =
            flags.ProjectName.Or(configurationFile.ProjectName, null).ThrowIfNull(nameof(configurationFile.ProjectName));
        configurationsToBePopulated.LogsDirectory =
            flags.LogsDirectory.Or(configurationFile.LogsDirectory, null).ThrowIfNull(nameof(configurationFile.LogsDirectory));
        configurationsToBePopulated.BypassExitCode = flags.BypassExitCode.Or(configurationFile.BypassExitCode, false);
        // The proxies dictionary is recreated on each call and filled from the flags alone.
        configurationsToBePopulated.Proxies = new Dictionary<ProxyType, Proxy>();
        configurationsToBePopulated.ProxiesParameters(flags.Proxies);
        configurationsToBePopulated.BreakOnManifestFailure = flags.BreakOnManifestFailure.Or(configurationFile.BreakOnManifestFailure, false);
        configurationsToBePopulated.DisableParameterSanitization= flags.DisableParameterSanitization.Or(configurationFile.DisableParameterSanitization, false);
    }
    
}
