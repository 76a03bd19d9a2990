/*
 * Prefixes the command with one export per variable, values in double quotes, e.g. {A: 1} and "ls"
 * give export A="1"; ls.
 */
using System.Text;
using Peldera.Infra;

namespace Peldera.SourceResolver.CommandExecution;

public static class CommandRequestExtensions
{
    public static string InjectEnvironmentVariables(this CommandRequest request)
    {
        return request.EnvironmentVariables
            .EmptyIfNull()
            .Aggregate(new StringBuilder(), (script, env) => script.Append($"export {env.Key}=\"{env.Value}\"; "))
            .Append(request.Command)
            .ToString();
    }
}
