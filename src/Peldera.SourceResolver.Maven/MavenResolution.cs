/*
 * Helpers shared by the Maven resolver. The scope helpers test dependency scope strings without
 * regard to case. GetLocalRepository creates a disposable folder under a project to act as a local
 * Maven repository. The folder's name is chosen once and kept in a static field, so every later
 * call in the same process reuses that name, whatever project path it gets.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Maven;

internal static class MavenResolution
{
    internal const string MavenResolverExecutable = "maven-resolver";
    private const string DevelopmentScopeName = "test";
    private const string ProvidedScopeName = "provided";

    /// <summary>
    /// Null until the first GetLocalRepository call, then fixed for the life of the process.
    /// </summary>
    private static string? _mavenRepositoryName;

    /// <summary>
    /// Matches "test", "TEST" or "Test". A null scope returns false rather than throwing.
    /// </summary>
    internal static bool IsDevelopmentScope(this string scope) =>
        DevelopmentScopeName.Equals(scope, StringComparison.InvariantCultureIgnoreCase);

    internal static bool IsProvidedScope(this string scope) =>
        ProvidedScopeName.Equals(scope, StringComparison.InvariantCultureIgnoreCase);

    internal static DisposableFolder GetLocalRepository(
        string projectPath,
        IExtendedLogger logger,
        IFileSystem fileSystem,
        IOperatingSystemProvider operatingSystemProvider)
    {
        // GetRandomFileName returns a random name with an extension. Dropping the extension leaves
        // a short random stem, which is appended to "maven-repository-".
        _mavenRepositoryName ??= $"maven-repository-{fileSystem.Path.GetFileNameWithoutExtension(fileSystem.Path.GetRandomFileName())}";

        return new DisposableFolder(fileSystem.Path.Combine(projectPath, _mavenRepositoryName), logger, operatingSystemProvider, fileSystem);
    }
}
