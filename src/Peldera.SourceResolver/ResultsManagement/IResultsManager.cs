/*
 * Saves a scan's results under its scan id, and checks for or reads back the dependency resolution
 * results by that id.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.ResultsManagement;

public interface IResultsManager
{
    Task SaveResults(SourceResolverResult scanResult, Guid scanId);

    Task<bool> CheckDependencyResolutionResults(Guid scanId);

    Task<IReadOnlyCollection<DependencyResolutionResult>> GetDependencyResolutionResults(Guid scanId);
}
