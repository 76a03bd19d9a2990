/*
 * Declares the logging, project, proxy and exit-code options read the same way whichever verb
 * parsed them, and OfflineConfigurationFlags implements them all as command-line options.
 */
using System.Collections.Generic;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

/// <summary>
/// Flags shared by every verb
/// </summary>
public interface ICommonConfigurationFlags
{
    bool IsQuiet { get; }
    string LogLevel { get; }
    string ProjectName { get; }
    string LogsDirectory { get; }
    bool BypassExitCode { get; }
    IEnumerable<string> Proxies { get; }
    bool BreakOnManifestFailure { get; }
    bool DisableParameterSanitization { get; }
}
