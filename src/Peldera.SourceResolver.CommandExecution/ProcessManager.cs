using System.Diagnostics;
using System.Text;

namespace Peldera.SourceResolver.CommandExecution;

public sealed class ProcessManager : IProcessManager
{
    public Process ExecuteProcess(
        string workingDirectory, string processName, string args, IDictionary<string, string> environmentVariables)
    {
        var startInfo = new ProcessStartInfo
        {
            WorkingDirectory = workingDirectory,
            FileName = processName,
            Arguments = args,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            CreateNoWindow = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8
        };

        AddUserEnvironmentVariables(startInfo, environmentVariables);

        return Process.Start(startInfo);
    }

    /// <summary>
    /// Add user environment variables to the ProcessStartInfo object
    /// After .NET 7, there was a change in the environment variables initialization:
    /// calling to EnvironmentVariables on ProcessStartInfo now initializes 
    /// the object with the current process environment variables.
    /// This means we need to explicitly clear them which was not done previously since
    /// EnvironmentVariables were initialized lazily only when we call setting a variable (startInfo.EnvironmentVariables[name] = value).
    /// </summary>
    private static void AddUserEnvironmentVariables(
        ProcessStartInfo startInfo, IDictionary<string, string> environmentVariables)
    {
        startInfo.EnvironmentVariables.Clear();
        var envs = environmentVariables ?? Enumerable.Empty<KeyValuePair<string, string>>();
        foreach (var (name, value) in envs)
        {
            startInfo.EnvironmentVariables[name] = value;
        }
    }
}
