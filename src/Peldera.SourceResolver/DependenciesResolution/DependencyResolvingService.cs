/*
 * Looks up each resolver by name in the Autofac lifetime scope and times its run per manifest.
 * Manifests are handled one after another in the given order, and a failure in one never keeps the
 * later ones from running.
 */
using Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.DependenciesResolution;

/// <summary>
/// Runs, one manifest at a time, the resolver registered under the name its options give. A
/// resolver that is missing or throws gives a FailedToResolve result for that manifest; a
/// cancelled scan stops here.
/// </summary>
public sealed class DependencyResolvingService(
    ILifetimeScope lifetimeScope,
    IExecutionTimeCollector executionTimeCollector,
    IExtendedLogger logger) : IDependencyResolvingService
{
    public async Task<IReadOnlyCollection<DependencyResolutionResult>> ResolveDependencies(string projectPath,
        IReadOnlyCollection<ManifestResolvingConfiguration> configurations)
    {
        var results = new List<DependencyResolutionResult>();

        // Each configuration deconstructs into the manifest's relative path and its options; the
        // await inside the loop means no two resolvers run at once.
        foreach (var (manifestFileRelativePath, resolveOptions) in configurations)
        {
            try
            {
                // The name must match a Named registration such as YarnRegistrarModule's; an
                // unknown name throws here and is reported like any resolver failure.
                var resolver = lifetimeScope.ResolveNamed<IDependencyResolver>(resolveOptions.ResolverName);
                // AddRange is used because one manifest may yield several results, and each one
                // counts separately in ResolutionResultsAggregator's ManifestFilesFound.
                results.AddRange(await executionTimeCollector.CollectExecutionTimeForManifestFileAsync(
                    () => resolver.ResolveDependencies(projectPath, manifestFileRelativePath, resolveOptions),
                    MetricNames.DependencyResolverTime, manifestFileRelativePath, resolveOptions.DependencyType.ToString()));
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // The filter lets OperationCanceledException through, so cancellation aborts the
                // loop, and the results gathered so far are not returned.
                logger.Error($"Unable to resolve the dependencies of {manifestFileRelativePath}.", e);
                results.Add(new DependencyResolutionResult
                {
                    PackageManagerFile = manifestFileRelativePath,
                    DependencyResolverStatus = DependencyResolverStatus.FailedToResolve,
                    Message = e.Message
                });
            }
        }

        return results;
    }
}
