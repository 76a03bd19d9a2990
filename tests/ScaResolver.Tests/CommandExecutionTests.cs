using Peldera.SourceResolver.CommandExecution;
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
}
