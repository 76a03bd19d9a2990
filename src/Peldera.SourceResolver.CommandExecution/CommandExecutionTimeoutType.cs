/*
 * Lists four timeout levels; Default comes first, so it is the enum's zero value.
 */
namespace Peldera.SourceResolver.CommandExecution;
public enum CommandExecutionTimeoutType
{
	Default,
	Short,
	Medium,
	Long
}
