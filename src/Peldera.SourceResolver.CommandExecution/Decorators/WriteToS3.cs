/*
 * Wraps another command executor so that each command run also leaves a text record in storage,
 * filed under the current scan's id. Each execute method first awaits the inner executor, then
 * uploads the working directory, command, exit code, output and error, and returns the inner
 * result unchanged. The success check is sent through the output-file path, so it is recorded too.
 * Scan arguments are read once at construction. When they are null, the upload is skipped with a
 * debug message.
 */
using System.IO.Abstractions;
using CxSca.Storage.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.CommandExecution.Decorators
{
    public sealed class WriteToS3(
        IScanArgumentsProvider scanArgumentsProvider,
        ICommandExecutor commandExecutor,
        IStorageClient storageClient,
        IExtendedLogger logger,
        IFileSystem fileSystem) : WriteToS3Decorator(commandExecutor)
    {
        private readonly IScanArguments _scanArguments = scanArgumentsProvider.GetScanArguments();

        public override async Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null)
        {
            var result = await base.ExecuteCommand(request, commandExecutionTimeout);

            await UploadFile(request.WorkingDirectory, request.Command, result);

            return result;
        }

        public override async Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null)
        {
            var result = await base.ExecuteCommandAndReadOutputFile(request, commandExecutionTimeout);

            await UploadFile(request.WorkingDirectory, request.Command, result);

            return result;
        }

        public override async Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request, CommandExecutionTimeout? commandExecutionTimeout = null)
        {
            // Calls this class's own override rather than the wrapped
            // IsCommandSuccessfullyExecuted, so the run is uploaded; the inner executor's success
            // check is never used here.
            var result = await ExecuteCommandAndReadOutputFile(request, commandExecutionTimeout);

            return result.Success;
        }

        private async Task UploadFile(string workingDirectory, string command, CommandResult processOutput)
        {
            if (_scanArguments == null)
            {
                logger.Debug($"Cannot upload {command} result because {nameof(_scanArguments)} are not initialized");
                return;
            }

            var outputStream = $"""
Working Directory: {workingDirectory}
Command: {command}
Exit Code: {processOutput.ExitCode}
Output:
{processOutput.Output}
Error:
{processOutput.Error}
""".ToStream();

            var scanId = _scanArguments.ScanId;
            var fileName = $"{Guid.NewGuid()}.txt";
            // Builds a key such as {scanId}/command-execution/{guid}.txt, joined with the file
            // system's separator; a new GUID per call keeps records from the same scan apart.
            var uploadKey = fileSystem.Path.Combine(scanId.ToString(), "command-execution", fileName);

            logger.Info($"Wrote command: {command} information to: {uploadKey}");

            // Upload errors are caught and only logged as warnings, so a storage failure never
            // changes or fails the command result already returned by the inner executor.
            try
            {
                await storageClient.UploadStreamAsync(outputStream, uploadKey, new UploadOptions { Overwrite = true });
            }
            catch (Exception ex)
            {
                logger.Warning($"Failed to upload file: {ex.Message}", ex);
            }
        }
    }
}
