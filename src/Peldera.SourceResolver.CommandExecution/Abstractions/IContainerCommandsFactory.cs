/*
 * Builds the shell command line that runs a command inside a package-manager container.
 */
namespace Peldera.SourceResolver.CommandExecution.Abstractions;

public interface IContainerCommandsFactory
{
    string CreateExecuteCommand(string packageManagersNamespace, string jobName, string containerName, string command);
}
