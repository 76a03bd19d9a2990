/*
 * Sends each command request either straight to the wrapped executor or, for package-manager
 * environments that have an image, turns it into a container exec command that the wrapped
 * executor then runs. ExecuteCommand picks the target container from three inputs: the
 * environment, the release name that ContainerInitializer stored at startup, and the scan's
 * execution id. It then prefixes a cd into the path relative to the scan code root and replaces
 * the command. ExecuteCommandAndReadOutputFile and IsCommandSuccessfullyExecuted build on it by
 * writing output to a temp file and reading it back in follow-up calls. The request object is
 * changed in place.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.CommandExecution.Container;

/// <summary>
/// Registered as an Autofac decorator of ICommandExecutor, so the injected ICommandExecutor is the
/// inner executor being wrapped, and every container command in the end runs through it.
/// </summary>
public sealed class ContainerCommandExecutor : ICommandExecutor
{
    private readonly IFileSystem _fileSystem;
    private readonly ICommandExecutor _commandExecutor;
    private readonly IContainerConfig _containerConfig;
    private readonly IContainerNameFactory _containerNameFactory;
    private readonly IContainerCommandsFactory _commandsFactory;
    private readonly IScanArguments _scanArguments;
    private readonly IExecutionEnvironmentDataProvider _executionEnvironmentDataProvider;

    public ContainerCommandExecutor(IFileSystem fileSystem,
        ICommandExecutor commandExecutor,
        IContainerConfig containerConfig,
        IContainerNameFactory containerNameFactory,
        IContainerCommandsFactory commandsFactory,
        IScanArgumentsProvider scanArgumentsProvider,
        IExecutionEnvironmentDataProvider executionEnvironmentDataProvider)
    {
        _fileSystem = fileSystem;
        _commandExecutor = commandExecutor;
        _containerConfig = containerConfig;
        _containerNameFactory = containerNameFactory;
        _commandsFactory = commandsFactory;
        // Scan arguments are read once here, so the execution id used for container names and path
        // prefixes is fixed for the life of this instance.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _executionEnvironmentDataProvider = executionEnvironmentDataProvider;
    }

    public async Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout commandExecutionTimeout = null)
    {
        if (ShouldUseLocalCommandLine(request))
        {
            return await _commandExecutor.ExecuteCommand(request, commandExecutionTimeout);
        }

        var containerName = _containerNameFactory.GetContainerName(request.ExecutionEnvironment, ContainerInitializer.ReleaseName,
            _scanArguments.InternalExecutionId);

        // This runs before the command is wrapped below so that the cd prefix ends up inside the
        // container command rather than outside it.
        ChangeWorkingDirToRelativeDir(request);
        // With a package-managers pod name set, the exec targets "job/<name>" in the configured
        // namespace, e.g. "pm-1" gives "job/pm-1"; otherwise it targets this pod's own Name with
        // an empty namespace.
        var jobName = string.IsNullOrEmpty(ContainerInitializer.PackageManagersPodName)
            ? ContainerInitializer.Name
            : $"job/{ContainerInitializer.PackageManagersPodName}";

        var packageManagersNamespace = string.IsNullOrWhiteSpace(ContainerInitializer.PackageManagersPodName)
            ? string.Empty
            : _containerConfig.PackageManagersNamespace;

        request.Command = _commandsFactory.CreateExecuteCommand(packageManagersNamespace, jobName, containerName, request.InjectEnvironmentVariables());
        request.Root = true;

        return await _commandExecutor.ExecuteCommand(request, commandExecutionTimeout);
    }

    public async Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request,
        CommandExecutionTimeout commandExecutionTimeout = null)
    {
        if (ShouldUseLocalCommandLine(request))
        {
            return await _commandExecutor.ExecuteCommandAndReadOutputFile(request, commandExecutionTimeout);
        }

        // Output is appended to a randomly named file under the temp path reported by the local
        // file system. The redirect is added before ExecuteCommand wraps the command, so the file
        // is written where the command runs.
        var tempDir = _fileSystem.Path.GetTempPath();
        var tempFile = _fileSystem.Path.GetRandomFileName();
        var fileFullPath = _fileSystem.Path.Combine(tempDir, tempFile);

        request.Command += " >> " + fileFullPath;
        var result = await ExecuteCommand(request, commandExecutionTimeout);

        // On a non-zero exit the file is only removed and the first result is returned; the
        // cleanup call's result is ignored.
        if (result.ExitCode != 0)
        {
            await ExecuteCommand(new CommandRequest(string.Empty, $"rm -f {fileFullPath}", request.ExecutionEnvironment), commandExecutionTimeout);
            return result;
        }

        var readOutputFileRequest = new CommandRequest(string.Empty, $"cat {fileFullPath} && rm -f {fileFullPath}", request.ExecutionEnvironment);
        var fileResult = await ExecuteCommand(readOutputFileRequest, commandExecutionTimeout);

        // On success the caller gets the file content printed by cat, not the output of the first
        // call.
        return fileResult.ExitCode == 0
            ? new CommandResult(fileResult.Output, fileResult.Error, fileResult.ExitCode)
            : fileResult;
    }

    public async Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request, CommandExecutionTimeout commandExecutionTimeout = null)
    {
        var result = await ExecuteCommandAndReadOutputFile(request, commandExecutionTimeout);
        return result.Success;
    }

    /// <summary>
    /// Default environments run unchanged on the inner executor. So does any environment for which
    /// the provider returns a blank image, which it does for every environment type it does not
    /// map.
    /// </summary>
    private bool ShouldUseLocalCommandLine(CommandRequest request)
    {
        return request.ExecutionEnvironment == ExecutionEnvironment.Default
               || string.IsNullOrWhiteSpace(_executionEnvironmentDataProvider.GetPackageManagerImage(request.ExecutionEnvironment));
    }

    /// <summary>
    /// Example with execution id 42: "/tmp/scans/42/code/app/web" becomes "app/web" and the command
    /// becomes "cd 'app/web'; npm ls". "/tmp/scans/42/code" becomes empty and leaves the command
    /// unchanged, as does an empty WorkingDirectory.
    /// </summary>
    private void ChangeWorkingDirToRelativeDir(CommandRequest request)
    {
        if (string.IsNullOrEmpty(request.WorkingDirectory))
        {
            return;
        }

        var prefix = $"/tmp/scans/{_scanArguments.InternalExecutionId}/code/";
        var relativeDir = request.WorkingDirectory.Replace(prefix, string.Empty);
        relativeDir = relativeDir.Replace($"/tmp/scans/{_scanArguments.InternalExecutionId}/code", string.Empty);
        // Each single quote is closed, escaped and reopened, so a directory named it's becomes
        // 'it'\''s' and stays one shell word.
        var escapedRelativeDir = relativeDir.Replace("'", "'\\''");
        request.Command = relativeDir.IsNullOrEmpty() ? request.Command : $"cd '{escapedRelativeDir}'; {request.Command}";
    }
}
