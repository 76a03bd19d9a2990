/*
 * Runs Maven-related command lines through a shared ICommandExecutor, always in the Maven
 * execution environment. Version checks go through GetToolVersionOutput. It runs "mvn --version"
 * with a short timeout, logs the attempt and any failure, and returns the output on success or
 * null on failure. GetExecutionEnvironmentInfo parses both the Maven and the Java version from
 * that single output. IsMavenInstalled only checks that output exists. The native resolver check
 * and arbitrary CLI calls go straight to the executor without that helper.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Maven.CommandExecutor
{
    internal sealed class MavenCommandExecutor : IMavenCommandExecutor
    {
        private readonly IExtendedLogger _logger;
        private readonly ICommandExecutor _commandExecutor;
        /// <summary>
        /// Captures everything between "Java version:" (which must follow whitespace) and the next
        /// comma, so "... Java version: 17.0.2, vendor ..." yields " 17.0.2" with its leading
        /// space.
        /// </summary>
        private static readonly Regex ParseJavaVersionRegex = new(@"\sJava\sversion\:(?<version>.*?)\,", RegexOptions.Compiled);
        /// <summary>
        /// Captures the token after "Apache Maven " up to the next whitespace, so "Apache Maven
        /// 3.9.6 (abc)" yields "3.9.6"; a version with no whitespace after it does not match.
        /// </summary>
        private static readonly Regex ParsePackageManagerVersionRegex = new(@"Apache\sMaven\s(?<version>.*?)\s", RegexOptions.Compiled);
        private const string CheckMavenInstallCommand = "mvn --version";
        private const string CheckMavenResolverInstallCommand = "maven-resolver version";

        public MavenCommandExecutor(IExtendedLogger logger, ICommandExecutor commandExecutor)
        {
            _logger = logger;
            _commandExecutor = commandExecutor;
        }

        public Task<CommandResult> InvokeCliService(string workingDirectory, string command, IDictionary<string, string> environmentVariables = null)
        {
            // Unlike the version checks below, no timeout object is passed here; the executor
            // receives null.
            return _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory,
                    command,
                    environmentVariables,
                    ExecutionEnvironment.Maven),
                null);
        }

        public async Task<ExecutionEnvironmentInfo> GetExecutionEnvironmentInfo(ExecutionEnvironment executionEnvironment)
        {
            var mavenVersionOutput = await GetToolVersionOutput(executionEnvironment, Constants.PackageManager, CheckMavenInstallCommand);

            // When the check failed, both versions become empty strings rather than null, so an
            // info object is still returned.
            var mavenVersion = mavenVersionOutput is null ? string.Empty : 
                ToolVersionParser.ParseToolVersion(_logger, Constants.PackageManager, mavenVersionOutput, ParsePackageManagerVersionRegex);
            var javaVersion = mavenVersionOutput is null ? string.Empty : 
                ToolVersionParser.ParseToolVersion(_logger, Constants.Language, mavenVersionOutput, ParseJavaVersionRegex);

            return ExecutionEnvironmentInfo.Empty.WithPackageManagerInfo(Constants.PackageManager, mavenVersion)
                .WithLanguageInfo(Constants.Language, javaVersion);
        }

        public async Task<bool> IsMavenInstalled()
        {
            // Maven counts as installed whenever "mvn --version" succeeds; the output itself is
            // not inspected.
            return await GetToolVersionOutput(ExecutionEnvironment.Maven, Constants.PackageManager, CheckMavenInstallCommand) is not null;
        }
        
        public Task<bool> IsNativeMavenApiInstalled()
        {
            // Only success matters here; the output of "maven-resolver version" is discarded and
            // the working directory is an empty string.
            return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(string.Empty,
                    CheckMavenResolverInstallCommand,
                    ExecutionEnvironment.Maven),
                new CommandExecutionTimeout(CommandExecutionTimeoutType.Short));
        }
        
        private async Task<string> GetToolVersionOutput(ExecutionEnvironment executionEnvironment, string packageManager, string command, string tool = null)
        {
            _logger.PackageManagerExecutingCommand(packageManager, command, tool);
            var commandResult = await _commandExecutor.ExecuteCommand(new CommandRequest(
                string.Empty,
                command,
                executionEnvironment), new CommandExecutionTimeout(CommandExecutionTimeoutType.Short));

            // On failure the output is dropped, so callers can treat null as "tool unavailable".
            if (commandResult.Success)
            {
                return commandResult.Output;
            }
            
            _logger.PackageManagerExecutingCommandFailed(packageManager, command, tool);
            return null;
        }
    }
}
