/*
 * Wraps a failed command result with a fixed sandbox-start message; its Request property stays
 * null.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.SandboxManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class StartingSandboxException(CommandResult result)
    : ContainerException(result, "Something went wrong when starting the sandbox.");
