/*
 * Base decorator that implements ICommandExecutor by passing each of the three calls straight to
 * the wrapped executor given at construction; subclasses override the virtual methods to add work
 * around that delegation.
 */
namespace Peldera.SourceResolver.CommandExecution.Decorators;

public abstract class WriteToS3Decorator : ICommandExecutor
{
    private readonly ICommandExecutor _commandExecutor;

    protected WriteToS3Decorator(ICommandExecutor commandExecutor)
    {
        _commandExecutor = commandExecutor;
    }

    public virtual Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null)
    {
        return _commandExecutor.ExecuteCommand(request, commandExecutionTimeout);
    }
    
    public virtual Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null)
    {
        return _commandExecutor.ExecuteCommandAndReadOutputFile(request, commandExecutionTimeout);
    }
    
    /// <summary>
    /// Delegates directly, so a subclass that adds work to the execute methods must override this
    /// too if that work should also run for success checks.
    /// </summary>
    public virtual Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null)
    {
        return _commandExecutor.IsCommandSuccessfullyExecuted(request, commandExecutionTimeout);
    }
}
