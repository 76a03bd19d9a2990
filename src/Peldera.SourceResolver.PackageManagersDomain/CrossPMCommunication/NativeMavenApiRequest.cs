using MediatR;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.CrossPMCommunication;

/// <summary>
/// Asks the Maven resolver to resolve a manifest through the native Maven API on behalf of another package manager.
/// </summary>
public sealed record NativeMavenApiRequest(string WorkingDirectory, string ManifestFile, ResolvingModuleType ResolvingModuleType)
    : IRequest<IEnumerable<DependencyResolutionResult>>;
