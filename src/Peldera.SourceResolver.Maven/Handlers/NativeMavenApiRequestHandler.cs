/*
 * MediatR handler that runs the native maven-resolver for one request and returns what the shared
 * resolution service collected. It resets the service and sets the module type before resolving. A
 * MavenApiException becomes an execution-error status plus a message. The resolution is then ended
 * and its results returned as an array.
 */
using MediatR;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.CrossPMCommunication;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder.Builder;
using Peldera.SourceResolver.Maven.MavenApi;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Maven.Handlers;

public sealed class NativeMavenApiRequestHandler : IRequestHandler<NativeMavenApiRequest, IEnumerable<DependencyResolutionResult>>
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly INativeMavenApiService _nativeMavenApiService;
    private readonly IExtendedLogger _logger;

    public NativeMavenApiRequestHandler(
        IDependencyResolutionService dependencyResolutionService,
        INativeMavenApiService nativeMavenApiService,
        IExtendedLogger logger)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _nativeMavenApiService = nativeMavenApiService;
        _logger = logger;
    }

    public async Task<IEnumerable<DependencyResolutionResult>> Handle(NativeMavenApiRequest request, CancellationToken cancellationToken)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetResolvingModuleType(request.ResolvingModuleType);

        try
        {
            // Always passes true for ignorePrivateRepos, so the generated command carries
            // use-default-repo.
            await _nativeMavenApiService.TryResolvePartialResults(_dependencyResolutionService, request.WorkingDirectory,
                request.ManifestFile, true, request.ResolvingModuleType);
        }
        catch (MavenApiException ex)
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ErrorOccurredDuringExecution);
            _dependencyResolutionService.SetMessage($"Maven package manager failed - {ex.Message}");
            _logger.Warning(ex.Message, ex);
        }

        // Reached after success, after a missing native tool (the service has already set that
        // status), or after a caught failure.
        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }
}
