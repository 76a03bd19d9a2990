using System.Collections;
using System.Text.RegularExpressions;
using Autofac;

namespace Peldera.SourceResolver.CommandExecution.Local;

/// <summary>
/// Runs a command on this machine through the shell, in the request's working directory, with
/// this process's environment plus the request's variables. A command that outlives its timeout
/// (Medium when none is given) is killed and fails; a failure whose output matches one of the
/// request's retry rules is run again, up to twice more.
/// </summary>
public sealed class LocalCommandExecutor(IProcessManager processManager) : ICommandExecutor
{
    private const int MaxRetries = 2;

    public async Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null)
    {
        var timeout = commandExecutionTimeout ?? new CommandExecutionTimeout(CommandExecutionTimeoutType.Medium);
        var result = await RunOnce(request, timeout);

        for (var retry = 0; retry < MaxRetries && !result.Success
             && (request.RetryRules ?? []).Any(rule => rule.IsMatch(result.Error) || rule.IsMatch(result.Output)); retry++)
        {
            result = await RunOnce(request, timeout);
        }

        return result;
    }

    public Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null) =>
        ExecuteCommand(request, commandExecutionTimeout);

    public async Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null) =>
        (await ExecuteCommand(request, commandExecutionTimeout)).Success;

    private async Task<CommandResult> RunOnce(CommandRequest request, CommandExecutionTimeout timeout)
    {
        var environmentVariables = Environment.GetEnvironmentVariables().Cast<DictionaryEntry>()
            .ToDictionary(entry => (string)entry.Key, entry => (string)entry.Value);
        foreach (var (name, value) in request.EnvironmentVariables ?? new Dictionary<string, string>())
        {
            environmentVariables[name] = value;
        }

        var workingDirectory = string.IsNullOrEmpty(request.WorkingDirectory) ? Environment.CurrentDirectory : request.WorkingDirectory;
        var (shell, argumentsPrefix) = OperatingSystem.IsWindows() ? ("cmd.exe", "/c ") : ("/bin/sh", "-c ");
        // The argument string is split as on Windows: only backslashes before a quote (or the closing quote) are
        // escapes, so those are doubled and each quote escaped, and the shell receives the command unchanged.
        var arguments = argumentsPrefix + (OperatingSystem.IsWindows() ? request.Command
            : $"\"{Regex.Replace(request.Command, "(\\\\*)(\"|\\z)", match => match.Groups[1].Value + match.Groups[1].Value + (match.Groups[2].Value == "\"" ? "\\\"" : ""))}\"");

        using var process = processManager.ExecuteProcess(workingDirectory, shell, arguments, environmentVariables);
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        using var timeoutSource = new CancellationTokenSource(TimeSpan.FromSeconds(timeout.TimeoutInSeconds));

        try
        {
            await process.WaitForExitAsync(timeoutSource.Token);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            return new CommandResult(await output,
                $"Timeout limit exceeded for the command execution. Retrying... ({timeout.TimeoutInSeconds} seconds: {request.Command})", -1);
        }

        return new CommandResult(await output, await error, process.ExitCode);
    }
}

public sealed class LocalCommandExecutorRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ProcessManager>().As<IProcessManager>().SingleInstance();
        builder.RegisterType<LocalCommandExecutor>().As<ICommandExecutor>().InstancePerDependency();
    }
}
