/*
 * Decides whether a Maven project at a given POM path uses any repository whose URL is malformed
 * or fails an HTTP HEAD request. HasPrivateRepositories asks the Maven CLI service to resolve the
 * project's repositories into a randomly named JSON file in the working directory. It reads the
 * URLs back through GetRepositories and probes them one at a time. If the CLI step fails, the
 * result is false.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Maven.CommandExecutor;
using Peldera.SourceResolver.Maven.CommandGenerator;
using Peldera.SourceResolver.Maven.PrivateRepositoryChecker.Dto;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Newtonsoft.Json;
using RestSharp;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Maven.PrivateRepositoryChecker;

internal sealed class PrivateRepositoryChecker : IPrivateRepositoryChecker
{
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IMavenCommandExecutor _mavenCommandExecutor;
    private readonly IMavenCommandGenerator _commandGenerator;
    private readonly IUserContext _userContext;
    private readonly IRestClient _restClient;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    /// <summary>
    /// The user context is fetched once here and reused on every call.
    /// </summary>
    public PrivateRepositoryChecker(IOperatingSystemProvider operatingSystemProvider, IMavenCommandExecutor mavenCommandExecutor,
        IUserContextProvider userContextProvider, IMavenCommandGenerator commandGenerator,
        IRestClient restClient, IFileSystem fileSystem, IExtendedLogger logger)
    {
        _userContext = userContextProvider.GetUserContext();
        _operatingSystemProvider = operatingSystemProvider;
        _mavenCommandExecutor = mavenCommandExecutor;
        _commandGenerator = commandGenerator;
        _restClient = restClient;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task<bool> HasPrivateRepositories(string workingDirectory, string relativeFilePath)
    {
        // Declarations made with using var are disposed in reverse order. The output file is
        // deleted first, then the local repository folder is disposed. This happens on every exit
        // path, including the early false return.
        using var localRepositoryFolder = MavenResolution.GetLocalRepository(workingDirectory, _logger, _fileSystem, _operatingSystemProvider);
        var outputFile = _fileSystem.Path.Combine(workingDirectory, _userContext.GetRandomFileName());
        using var disposableOutputFile = new Disposable(() => _fileSystem.DeleteFile(outputFile, _logger), _logger);

        var command = _commandGenerator.BuildResolveRepositoriesNativeApiArgs(
            relativeFilePath,
            localRepositoryFolder.Path,
            outputFile);
        var result = await _mavenCommandExecutor.InvokeCliService(workingDirectory, command);
        if (!result.Success)
        {
            _logger.Warning(
                $"Fail to retrieve repositories for: {relativeFilePath}. Continue with normal flow", null, new {Err = result.Error, Out = result.Output, Code = result.ExitCode});
            return false;
        }

        var repositories = GetRepositories(outputFile);
        foreach (var repository in repositories)
        {
            // A malformed URL counts as bad without sending a request; only well-formed URLs get
            // the HEAD probe. The first bad repository returns true, so later repositories are not
            // checked.
            var invalidUrl = repository.IsInvalidUrl(_logger);
            if (!invalidUrl)
            {
                invalidUrl = await _restClient.IsUrlUnreachableWithTimeout(IsFailedResponse, _logger,
                    repository, Method.HEAD);
            }

            if (invalidUrl) return true;
        }

        return false;
    }

    /// <summary>
    /// Any response that RestSharp doesn't mark successful counts as failed, such as a non-2xx
    /// status or a transport error. The string argument is ignored.
    /// </summary>
    private static bool IsFailedResponse(IRestResponse response, string _) => !response.IsSuccessful;

    /// <summary>
    /// Read and JSON errors are logged and yield an empty sequence, and so does JSON that
    /// deserializes to null. In either case HasPrivateRepositories then returns false.
    /// </summary>
    private IEnumerable<string> GetRepositories(string filePath)
    {
        RepositoriesDto? resolvedRepositories;
        try
        {
            var json = _fileSystem.ReadFile(filePath, _logger);
            _logger.Debug($"Response data from maven resolver library: {json}");
            resolvedRepositories = JsonConvert.DeserializeObject<RepositoriesDto>(json);
        }
        catch (Exception e)
        {
            _logger.Warning($"Could not read the resolved repositories from '{filePath}': {e}", e);
            return Enumerable.Empty<string>();
        }

        return resolvedRepositories?.Repositories ?? Enumerable.Empty<string>();
    }
}
