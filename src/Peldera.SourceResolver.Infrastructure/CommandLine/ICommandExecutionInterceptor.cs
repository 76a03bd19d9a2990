/*
 * Turns a process name, its arguments and environment variables into adapted process information.
 */
namespace Peldera.SourceResolver.Infrastructure.CommandLine;

public interface ICommandExecutionInterceptor
{
    AdaptedProcessInfo AdaptExecutionParams(string processName, string processArgs, IDictionary<string, string> environmentVariables);
}
