/*
 * Runs the command execution layer against a real /bin/sh: the process manager, the local executor
 * with its retry rules and its handling of the command text, the execution environment table, and
 * the container executor. In the container test the inner executor is replaced by one that records
 * each command and its timeout. The local tests need a POSIX shell and write into temporary
 * folders.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.Infra;
using Microsoft.Extensions.Logging.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.Docker;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Local;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Xunit;

namespace ScaResolver.Tests;

public class CommandExecutionTests
{
    [Fact]
    public void ProcessManagerRunsALocalProcessWithOnlyTheGivenEnvironment()
    {
        using var process = new ProcessManager().ExecuteProcess(Path.GetTempPath(), "/bin/sh", "-c \"echo $GREETING; pwd\"",
            new Dictionary<string, string> { ["GREETING"] = "hello" });
        var output = process.StandardOutput.ReadToEnd();
        // Standard output is read to the end before waiting, so a full pipe cannot block the child
        // while the test waits for it to exit.
        process.WaitForExit();

        // pwd prints the folder without the trailing slash that GetTempPath keeps, hence the
        // TrimEnd.
        Assert.Equal($"hello\n{Path.GetTempPath().TrimEnd('/')}\n", output);
    }

    [Fact]
    public async Task LocalExecutorRunsTheCommandInItsFolderAndRetriesOnlyFailuresMatchingARule()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Each run appends a line to runs.txt, prints the line count, writes flaky to standard
        // error and exits with 3, so the printed count tells how many runs have happened in this
        // folder.
        var command = "echo run >> runs.txt; cat runs.txt | wc -l; echo flaky 1>&2; exit 3";
        var executor = new LocalCommandExecutor(new ProcessManager());

        var retried = await executor.ExecuteCommand(new CommandRequest(folder, command, new Dictionary<string, string>(), null)
            { RetryRules = [new Regex("flaky")] });
        var notRetried = await executor.ExecuteCommand(new CommandRequest(folder, command, new Dictionary<string, string>(), null));

        // The retried call ran three times and returns the third run's result, with the count at 3
        // and Success false for exit code 3. The call without rules then runs once more, which
        // takes the count to 4.
        Assert.Equal(("3", "flaky", 3, false), (retried.Output.Trim(), retried.Error.Trim(), retried.ExitCode, retried.Success));
        Assert.Equal("4", notRetried.Output.Trim());
    }

    [Fact]
    public async Task LocalExecutorHandsTheShellTheCommandUnchanged()
    {
        var result = await new LocalCommandExecutor(new ProcessManager()).ExecuteCommand(
            new CommandRequest(Path.GetTempPath(), @"printf 'x\ny|'; echo 'it'\''s' ""a\""b"" 'c\'", ExecutionEnvironment.Default));

        // The shell, not the executor, undoes the quoting: printf expands \n, 'it'\''s' joins into
        // it's, "a\"b" gives a"b and 'c\' keeps its backslash.
        Assert.Equal("x\ny|it's a\"b c\\\n", result.Output);
    }
}

public class ExecutionEnvironmentTests
{
    [Fact]
    public void EnvironmentsAreKeyedByTheUpperCaseDependencyTypeWhateverNameTheyUse()
    {
        // Lerna is keyed NPM and the Python environments PYTHON or POETRY, so the key follows the
        // dependency type and not the environment's name.
        Assert.Equal(["PYTHON", "NPM", "POETRY", "MAVEN"], new[]
        {
            ExecutionEnvironment.PipPython312, ExecutionEnvironment.Lerna, ExecutionEnvironment.PoetryPython312, ExecutionEnvironment.Maven
        }.Select(environment => environment.Key));
        Assert.True(ExecutionEnvironment.Maven.SupportsCodeArtifact);
        Assert.False(ExecutionEnvironment.Lerna.SupportsCodeArtifact);
    }

    /// <summary>
    /// 200m is millicore notation, a fifth of a core.
    /// </summary>
    [Fact]
    public void AnEnvironmentWithoutACpuRequestAsksForMillicores() => Assert.Equal("200m", ExecutionEnvironment.Default.GetCpuRequest());
}

public class ContainerCommandExecutorTests
{
    private sealed class RecordingExecutor : ICommandExecutor
    {
        /// <summary>
        /// Each command with the timeout object it was given, in call order.
        /// </summary>
        public List<(string Command, CommandExecutionTimeout Timeout)> Calls { get; } = [];

        public Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout commandExecutionTimeout = null)
        {
            Calls.Add((request.Command, commandExecutionTimeout));
            return Task.FromResult(new CommandResult("output", string.Empty, 0));
        }

        /// <summary>
        /// Delegates to ExecuteCommand, so the call that reads the output file is recorded too.
        /// </summary>
        public Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request, CommandExecutionTimeout commandExecutionTimeout = null) =>
            ExecuteCommand(request, commandExecutionTimeout);

        public Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request, CommandExecutionTimeout commandExecutionTimeout = null) =>
            Task.FromResult(true);
    }

    [Fact]
    public async Task ReadingAContainerCommandsOutputFileKeepsTheCallersTimeoutOnBothCommands()
    {
        var inner = new RecordingExecutor();
        var scanArguments = new ScanArgumentsProvider(new ExtendedLogger(NullLogger.Instance));
        // InternalExecutionId goes into the container name, maven-42 in the expected command.
        scanArguments.SetScanArguments(new ScanArguments { InternalExecutionId = "42" });
        var containerConfig = ConfigurationProvider.LoadFromEnvironmentVariables<IContainerConfig>();
        var executor = new ContainerCommandExecutor(new FileSystem(), inner, containerConfig, new DockerContainerNameFactory(),
            new DockerContainerCommandsFactory(), scanArguments,
            new ExecutionEnvironmentDataProvider(ConfigurationProvider.LoadFromEnvironmentVariables<IPackageManagerImagesConfiguration>(), containerConfig));
        var timeout = new CommandExecutionTimeout(CommandExecutionTimeoutType.Long);

        // The request folder sits under /tmp/scans/42/code, and the expected command changes into
        // the path relative to that folder, app.
        var result = await executor.ExecuteCommandAndReadOutputFile(new CommandRequest("/tmp/scans/42/code/app", "mvn -v", ExecutionEnvironment.Maven), timeout);

        Assert.Equal("output", result.Output);
        // One command runs mvn with its output appended to a file, and a second command follows;
        // only the first one's text is checked.
        Assert.Equal(2, inner.Calls.Count);
        // The script given to sh -c is single-quoted, so each quote inside it is written as '\'' .
        Assert.StartsWith(@"docker exec maven-42 sh -c 'cd '\''app'\''; mvn -v >> ", inner.Calls[0].Command);
        // Assert.Same: the caller's timeout object itself, not an equal one, reaches both
        // commands.
        Assert.All(inner.Calls, call => Assert.Same(timeout, call.Timeout));
    }
}
