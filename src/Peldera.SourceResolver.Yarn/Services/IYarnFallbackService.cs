/*
 * Fallback step over a manifest and its workspace files, returning MissingPackage entries under
 * string keys; dev dependencies are included by default.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Yarn.Services;

public interface IYarnFallbackService
{
    public  Task<IDictionary<string, IEnumerable<MissingPackage>>> ApplyFallbackSystem(
        string workingDirectory,
        string packageJsonFilePath,
        IReadOnlySet<WorkspaceFile> workspacesFiles,
        bool ignoreDevDependencies = false);
}
