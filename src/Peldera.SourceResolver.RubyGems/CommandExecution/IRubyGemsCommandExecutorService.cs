using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.RubyGems.CommandExecution;

public interface IRubyGemsCommandExecutorService : IExecutionEnvironmentInfoCommandExecutor
{
    Task<bool> IsGemAvailable();
    Task<bool> IsBundlerAvailable();

    /// <summary>
    /// Runs bundler to write the lock file of the manifest into <paramref name="lockFileName"/> (next to the manifest).
    /// </summary>
    Task<CommandResult> RunLockCreationCommand(string workingDirectory, string relativeFilePath, string lockFileName);
}
