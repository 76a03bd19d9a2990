/*
 * Declares builders for Maven argument strings, either from a config file or for native API
 * resolution runs.
 */
namespace Peldera.SourceResolver.Maven.CommandGenerator;

internal interface IMavenCommandGenerator
{
    /// <summary>
    /// If callers omit useTestCompile and modulePath, they default to false and null.
    /// </summary>
    string BuildArgs(string configFilePath, string additionalArguments, bool useTestCompile = false, string modulePath = null);
    string BuildResolveDependenciesNativeApiArgs(string relativeFilePath, string localRepositoryFolder, string outputFilePath, bool ignorePrivateRepos);
    string BuildResolveRepositoriesNativeApiArgs(string relativeFilePath, string localRepositoryFolder, string outputFilePath);
}
