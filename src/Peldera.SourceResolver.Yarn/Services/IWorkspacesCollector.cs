/*
 * Gathers workspace files given two directories and the original manifest content.
 */
namespace Peldera.SourceResolver.Yarn.Services;

public interface IWorkspacesCollector
{
    public IReadOnlySet<WorkspaceFile> CollectWorkspacesFiles(string workingDirectory, string currentDirectory,
        string originalFileContent);
}
