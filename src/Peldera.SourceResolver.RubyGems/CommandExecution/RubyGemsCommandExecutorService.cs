/*
 * Runs Ruby tooling commands through the shared command executor in the RubyGems environment.
 * Version probes check whether gem and bundler exist and supply version strings for the
 * environment info. bundle lock writes a lock file. A probe that fails is logged and yields null,
 * which callers turn into false or an empty version.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.RubyGems.CommandExecution;

internal sealed class RubyGemsCommandExecutorService : IRubyGemsCommandExecutorService
{
    private const string PackageManager = "Bundler";
    private const string Language = "Ruby";
    private const string GemVersionCommand = "gem --version";
    private const string BundlerVersionCommand = "bundle --version";
    private const string RubyVersionCommand = "ruby --version";
    /// <summary>
    /// Takes the first non-space run after the prefix. Example: "Bundler version 2.4.19" gives
    /// 2.4.19.
    /// </summary>
    private static readonly Regex ParseBundlerVersionRegex = new(@"Bundler version (?<version>\S+)", RegexOptions.Compiled);
    /// <summary>
    /// Example: "ruby 3.2.2 (revision) [x86_64-linux]" gives 3.2.2.
    /// </summary>
    private static readonly Regex ParseRubyVersionRegex = new(@"ruby (?<version>\S+)", RegexOptions.Compiled);

    private readonly IExtendedLogger _logger;
    private readonly ICommandExecutor _commandExecutor;

    public RubyGemsCommandExecutorService(IExtendedLogger logger, ICommandExecutor commandExecutor)
    {
        _logger = logger;
        _commandExecutor = commandExecutor;
    }

    public async Task<bool> IsGemAvailable() =>
        await GetToolVersionOutput(ExecutionEnvironment.RubyGems, "RubyGems", GemVersionCommand) is not null;

    public async Task<bool> IsBundlerAvailable() =>
        await GetToolVersionOutput(ExecutionEnvironment.RubyGems, PackageManager, BundlerVersionCommand) is not null;

    public Task<CommandResult> RunLockCreationCommand(string workingDirectory, string relativeFilePath, string lockFileName)
    {
        // BUNDLE_GEMFILE gets only the file name and the command runs in workingDirectory, so that
        // directory must be the one holding the manifest.
        var gemfile = Path.GetFileName(relativeFilePath);
        var environmentVariables = new Dictionary<string, string> { { "BUNDLE_GEMFILE", gemfile } };
        var command = $"bundle lock --lockfile={lockFileName}";
        _logger.PackageManagerExecutingCommand(PackageManager, command, null);
        // Unlike the version probes, this call passes no timeout.
        return _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, environmentVariables, ExecutionEnvironment.RubyGems));
    }

    public async Task<ExecutionEnvironmentInfo> GetExecutionEnvironmentInfo(ExecutionEnvironment executionEnvironment)
    {
        // The two probes run one after the other; either may fail without stopping the other.
        var bundlerOutput = await GetToolVersionOutput(executionEnvironment, PackageManager, BundlerVersionCommand);
        var rubyOutput = await GetToolVersionOutput(executionEnvironment, Language, RubyVersionCommand);

        var bundlerVersion = bundlerOutput is null ? string.Empty :
            ToolVersionParser.ParseToolVersion(_logger, PackageManager, bundlerOutput, ParseBundlerVersionRegex);
        var rubyVersion = rubyOutput is null ? string.Empty :
            ToolVersionParser.ParseToolVersion(_logger, Language, rubyOutput, ParseRubyVersionRegex);

        return ExecutionEnvironmentInfo.Empty.WithPackageManagerInfo(PackageManager, bundlerVersion)
            .WithLanguageInfo(Language, rubyVersion);
    }

    private async Task<string> GetToolVersionOutput(ExecutionEnvironment executionEnvironment, string tool, string command)
    {
        _logger.PackageManagerExecutingCommand(tool, command, null);
        // The probes run with an empty working directory and a short timeout.
        var commandResult = await _commandExecutor.ExecuteCommand(new CommandRequest(string.Empty, command, executionEnvironment),
            new CommandExecutionTimeout(CommandExecutionTimeoutType.Short));

        // Success alone decides; an empty output still counts as available.
        if (commandResult.Success)
        {
            return commandResult.Output;
        }

        _logger.PackageManagerExecutingCommandFailed(tool, command, null);
        return null;
    }
}
