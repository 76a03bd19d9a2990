/*
 * Contract for resolving a Maven project's dependencies into a shared resolution service from
 * options, directories, the manifest path and a settings path; it returns a bool.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Maven
{
    internal interface IMavenService
    {
        Task<bool> TryResolveDependencies(
            IDependencyResolutionService dependencyResolutionService,
            MavenResolveOptions options,
            string baseDirectory,
            string workingDirectory,
            string relativeFilePath,
            string pathSettingsFile);
    }
}
