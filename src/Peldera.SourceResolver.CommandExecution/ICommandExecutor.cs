/*
 * Contract for running a CommandRequest with an optional timeout, returning either the full
 * CommandResult or only whether it succeeded.
 */
namespace Peldera.SourceResolver.CommandExecution;

public interface ICommandExecutor
{
    Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null);
    Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null);
    Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null);
}
