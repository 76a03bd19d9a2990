using Peldera.Infra;

namespace Peldera.SourceResolver.CommandExecution;

public static class CommandRequestExtensions
{
    public static string InjectEnvironmentVariables(this CommandRequest request)
    {
        return request.EnvironmentVariables
            .EmptyIfNull()
            .Aggregate(new System.Text.StringBuilder(), (seed, env) => seed.Append($"export {env.Key}=\"{env.Value}\"; "))
            .Append(request.Command)
            .ToString();
    }
}
