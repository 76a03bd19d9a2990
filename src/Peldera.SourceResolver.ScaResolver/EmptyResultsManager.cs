/*
 * Implements IResultsManager without storage, for any scan ID: SaveResults discards the result and
 * completes at once, CheckDependencyResolutionResults reports false, and
 * GetDependencyResolutionResults returns an empty collection.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.ResultsManagement;

namespace Peldera.SourceResolver.ScaResolver;

[ExcludeFromCodeCoverage]
public sealed class EmptyResultsManager : IResultsManager
{
    public Task SaveResults(SourceResolverResult scanResult, Guid scanId)
    {
        return Task.CompletedTask;
    }

    public Task<bool> CheckDependencyResolutionResults(Guid scanId)
    {
        return Task.FromResult(false);
    }

    public Task<IReadOnlyCollection<DependencyResolutionResult>> GetDependencyResolutionResults(Guid scanId)
    {
        // Typing the local gives the collection expression a target type and makes Task.FromResult
        // infer exactly the interface's return type.
        IReadOnlyCollection<DependencyResolutionResult> results = [];
        return Task.FromResult(results);
    }
}
