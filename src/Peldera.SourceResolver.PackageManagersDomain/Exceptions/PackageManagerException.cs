/*
 * Each subclass fixes the DependencyResolverStatus it stands for: NonParsable for an invalid file,
 * PackageManagerFailed for a failed install, and PrivateArtifactoryDetected for an unreachable
 * private artifactory. Log writes one warning holding the message, the module type and the
 * command, with the error and the output on their own lines.
 */
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

/// <summary>
/// A package-manager command failed; carries the resolver status it stands for and the command's output.
/// </summary>
public abstract class PackageManagerException(string message, DependencyResolverStatus status, ResolvingModuleType resolvingModuleType,
    string command, string error, string output) : Exception(message)
{
    public DependencyResolverStatus Status { get; } = status;

    /// <summary>
    /// Only Status is exposed; the module type, command, error and output are used only in this
    /// message.
    /// </summary>
    public void Log(IExtendedLogger logger) =>
        logger.Warning($"{Message} ({resolvingModuleType}): '{command}' failed.{Environment.NewLine}{error}{Environment.NewLine}{output}");
}

public sealed class InvalidFileException(string message, ResolvingModuleType resolvingModuleType, string command, string error, string output)
    : PackageManagerException(message, DependencyResolverStatus.NonParsable, resolvingModuleType, command, error, output);

public sealed class InstallDependenciesFailureException(string message, ResolvingModuleType resolvingModuleType, string command, string error, string output)
    : PackageManagerException(message, DependencyResolverStatus.PackageManagerFailed, resolvingModuleType, command, error, output);

public sealed class PrivateArtifactoryInaccessibleException(string message, ResolvingModuleType resolvingModuleType, string command, string error, string output)
    : PackageManagerException(message, DependencyResolverStatus.PrivateArtifactoryDetected, resolvingModuleType, command, error, output);
