using System.Text.RegularExpressions;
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
        process.WaitForExit();

        Assert.Equal($"hello\n{Path.GetTempPath().TrimEnd('/')}\n", output);
    }

    [Fact]
    public async Task LocalExecutorRunsTheCommandInItsFolderAndRetriesOnlyFailuresMatchingARule()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var command = "echo run >> runs.txt; cat runs.txt | wc -l; echo flaky 1>&2; exit 3";
        var executor = new LocalCommandExecutor(new ProcessManager());

        var retried = await executor.ExecuteCommand(new CommandRequest(folder, command, new Dictionary<string, string>(), null)
            { RetryRules = [new Regex("flaky")] });
        var notRetried = await executor.ExecuteCommand(new CommandRequest(folder, command, new Dictionary<string, string>(), null));

        Assert.Equal(("3", "flaky", 3, false), (retried.Output.Trim(), retried.Error.Trim(), retried.ExitCode, retried.Success));
        Assert.Equal("4", notRetried.Output.Trim());
    }
}

public class ExecutionEnvironmentTests
{
    [Fact]
    public void EnvironmentsAreKeyedByTheUpperCaseDependencyTypeWhateverNameTheyUse()
    {
        Assert.Equal(["PYTHON", "NPM", "POETRY", "MAVEN"], new[]
        {
            ExecutionEnvironment.PipPython312, ExecutionEnvironment.Lerna, ExecutionEnvironment.PoetryPython312, ExecutionEnvironment.Maven
        }.Select(environment => environment.Key));
        Assert.True(ExecutionEnvironment.Maven.SupportsCodeArtifact);
        Assert.False(ExecutionEnvironment.Lerna.SupportsCodeArtifact);
    }
}
