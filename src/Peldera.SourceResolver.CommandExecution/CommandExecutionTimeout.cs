/*
 * Maps a timeout category to a fixed number of seconds: Short is 60, Medium 600, Long 3600, and
 * any other value 14400.
 */
namespace Peldera.SourceResolver.CommandExecution;

public sealed class CommandExecutionTimeout(CommandExecutionTimeoutType type)
{
    public CommandExecutionTimeoutType Type { get; } = type;

    public int TimeoutInSeconds { get; } = type switch
    {
        CommandExecutionTimeoutType.Short => 60,
        CommandExecutionTimeoutType.Medium => 600,
        CommandExecutionTimeoutType.Long => 3600,
        _ => 14400
    };
}
