/*
 * Three fixed log messages used by the package managers: an added execution environment at info
 * level, a command about to run at debug level, and a failed command at warning level. Each
 * message inserts its arguments as given, with no checks.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.Extensions;

/// <summary>
/// Log messages shared by the package managers.
/// </summary>
public static class PackageManagerLoggerExtensions
{
    /// <summary>
    /// The environment is written out through its ToString.
    /// </summary>
    public static void ExecutionEnvironmentAdded(this IExtendedLogger logger, ExecutionEnvironment executionEnvironment) =>
        logger.Info($"Execution environment {executionEnvironment} added");

    public static void PackageManagerExecutingCommand(this IExtendedLogger logger, string packageManager, string command, string tool) =>
        logger.Debug($"{packageManager}: executing command '{command}' (tool {tool})");

    public static void PackageManagerExecutingCommandFailed(this IExtendedLogger logger, string packageManager, string command, string tool) =>
        logger.Warning($"{packageManager}: command '{command}' (tool {tool}) failed");
}
