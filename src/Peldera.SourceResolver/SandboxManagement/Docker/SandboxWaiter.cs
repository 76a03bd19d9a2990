/*
 * Polls Docker until the Compose project named by resourceName has as many running containers as
 * there are execution environments. A blank name or an empty environment list returns at once, and
 * a failed wait throws. Each poll runs docker ps for the project label, counts the returned IDs,
 * then sleeps.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.SandboxManagement.Docker;

public sealed class SandboxWaiter : ISandboxWaiter
{
    /// <summary>
    /// A name must start with a letter or digit and contain only letters, digits, underscores, dots
    /// and hyphens. Any other name, such as one with a space or semicolon, is rejected before it is
    /// concatenated into the command.
    /// </summary>
    private static readonly Regex ProjectNamePattern = new("^[A-Za-z0-9][A-Za-z0-9_.-]*$", RegexOptions.Compiled);

    private readonly ICommandExecutor _commandExecutor;
    private readonly IExtendedLogger _logger;
    private readonly int _maximumWaitTimeForSandbox;
    private readonly int _delayTimeInSeconds;

    public SandboxWaiter(ICommandExecutor commandExecutor, IExtendedLogger logger,
        ISourceResolverConfiguration sourceResolverConfiguration)
    {
        _commandExecutor = commandExecutor;
        _logger = logger;
        _maximumWaitTimeForSandbox = sourceResolverConfiguration.SandboxMaximumWaitTime;
        _delayTimeInSeconds = sourceResolverConfiguration.SandboxDelayTimeInSeconds;
    }

    public async Task WaitForReadyState(IEnumerable<ExecutionEnvironment> executionEnvironments, string resourceName)
    {
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return;
        }

        var expectedCount = executionEnvironments.Count();
        if (expectedCount == 0)
        {
            return;
        }

        if (!await WaitForContainersToStart(resourceName, expectedCount))
        {
            throw new Exception("Something went wrong while waiting for the package managers to start.");
        }
    }

    private async Task<bool> WaitForContainersToStart(string projectName, int expectedCount)
    {
        if (!ProjectNamePattern.IsMatch(projectName))
        {
            return false;
        }

        var command = "docker ps -q --filter label=com.docker.compose.project=" + projectName +
                      " --filter status=running";
        // Integer division sets the poll count: a wait of 60 with a delay of 5 gives 12 polls. A
        // wait smaller than the delay gives no polls, and a zero delay throws
        // DivideByZeroException.
        var maxIterations = _maximumWaitTimeForSandbox / _delayTimeInSeconds;
        for (var i = 0; i < maxIterations; i++)
        {
            var commandResult = await _commandExecutor.ExecuteCommand(
                new CommandRequest("./", command, ExecutionEnvironment.Default), null);
            if (i == 0)
            {
                _logger.Info(
                    "Executed command to wait for package managers readiness.",
                    new { command, result = commandResult });
            }

            if (AreContainersReady(commandResult, expectedCount))
            {
                return true;
            }

            // The delay is in seconds; the last failed poll still sleeps once before false is
            // returned.
            await Task.Delay(_delayTimeInSeconds * 1000);
        }

        return false;
    }

    /// <summary>
    /// A failed command counts as not ready. Each non-empty output line is one container ID, and
    /// any count at or above the expected number passes; for 3 expected and 2 lines it logs 2/3 and
    /// returns false.
    /// </summary>
    private bool AreContainersReady(CommandResult result, int expectedCount)
    {
        if (!result.Success)
        {
            return false;
        }

        var readyCount = result.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length;
        if (readyCount < expectedCount)
        {
            _logger.Info(
                $"Package managers not ready. {readyCount}/{expectedCount} running.",
                result);
            return false;
        }

        _logger.Info("Package managers are ready.");
        return true;
    }
}
