/*
 * Asynchronously reports whether private repositories exist for a file under a working directory.
 */
namespace Peldera.SourceResolver.Maven.PrivateRepositoryChecker;

public interface IPrivateRepositoryChecker
{
    Task<bool> HasPrivateRepositories(string workingDirectory, string relativeFilePath);
}
