/*
 * Declares the scan's entry-point contracts. ISourceResolver scans a project, optionally for a
 * private dependency, reads back ScaResolver results, and starts and inspects sandboxes.
 * IScanExecutor runs one scan in the current context. IScanSettingsBuilder prepares, fills and
 * clears the per-scan settings and contexts.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.SandboxManagement;

namespace Peldera.SourceResolver.Interfaces;

public interface ISourceResolver
{
    Task<SourceResolverResult> ScanProjectAsync(string projectPath, ScanArguments scanArguments,
        IReadOnlyCollection<ExecutionEnvironment> executionEnvironments);

    Task<SourceResolverResult> ScanProjectAsync(string projectPath, ScanArguments scanArguments,
        IReadOnlyCollection<ExecutionEnvironment> executionEnvironments, IPrivateDependencyInfo privateDependencyInfo);

    Task<SourceResolverResult> CheckIfScaResolverResult(ScanArguments scanArguments, string projectPath);

    Task<string> CreateSandbox(SandboxParameters sandboxParameters);

    Task<string> CreatePackageManagersSandbox(IEnumerable<ExecutionEnvironment> executionEnvironments);

    Task LogSandboxEvents(string resourceName);
}

public interface IScanExecutor
{
    /// <summary>
    /// ScanExecutor implements this and takes the project path and scan arguments from the current
    /// project context, not from parameters.
    /// </summary>
    Task<SourceResolverResult> ScanProjectAsync(IReadOnlyCollection<ExecutionEnvironment> executionEnvironments);
}

public interface IScanSettingsBuilder
{
    /// <summary>
    /// SandboxCreator calls this with the sandbox parameters' scan arguments before it sets the
    /// scan timeout and writes any manifest.
    /// </summary>
    void SetupScan(IScanArguments scanArguments);

    void SetupScanContexts(IProjectContext projectContext, IUserContext userContext);

    void CleanScanContexts();

    Task<(IUserContext userContext, IProjectContext projectContext)> InitializeContexts(ScanArguments scanArguments,
        IPrivateDependencyInfo privateDependencyInfo, string projectPath);
}
