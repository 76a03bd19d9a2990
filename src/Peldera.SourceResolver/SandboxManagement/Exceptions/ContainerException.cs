/*
 * Abstract base for sandbox container errors that carries either the failing command request or
 * its result; each constructor sets only one, leaving the other null.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.SandboxManagement.Exceptions;

[ExcludeFromCodeCoverage]
public abstract class ContainerException : Exception
{
    public CommandRequest? Request { get; }
    public CommandResult? Result { get; }

    protected ContainerException(CommandRequest request, string message) : base(message)
    {
        Request = request;
    }

    protected ContainerException(CommandResult result, string message) : base(message)
    {
        Result = result;
    }
}
