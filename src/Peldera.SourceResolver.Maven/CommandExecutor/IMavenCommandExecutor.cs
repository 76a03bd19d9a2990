/*
 * Contract for running Maven-environment commands and checking whether Maven and the native
 * maven-resolver tool are installed; its base interface adds execution-environment info.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Maven.CommandExecutor
{
    internal interface IMavenCommandExecutor : IExecutionEnvironmentInfoCommandExecutor
    {
        Task<CommandResult> InvokeCliService(string workingDirectory, string command, IDictionary<string, string> environmentVariables = null);

        Task<bool> IsMavenInstalled();

        Task<bool> IsNativeMavenApiInstalled();
    }
}
