/*
 * Record holding a process name, its argument string and its environment variables.
 */
namespace Peldera.SourceResolver.Infrastructure.CommandLine;

public sealed record AdaptedProcessInfo(string ProcessName, string ProcessArgs, IDictionary<string, string> EnvironmentVariables);
