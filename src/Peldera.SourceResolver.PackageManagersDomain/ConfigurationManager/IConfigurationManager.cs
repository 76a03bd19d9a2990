/*
 * Contract for applying transformations to a project, given all its execution environments and
 * configuration files, and for reporting a package manager's configuration file, directory and
 * execution environments.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;

public interface IConfigurationManager
{
    Task ApplyTransformations(string projectPath, IReadOnlyCollection<ExecutionEnvironment> allExecutionEnvironments, IReadOnlyCollection<string> allConfigurationFiles);

    string GetPackageManagerConfigurationFile();

    string GetPackageManagerDirectory();

    IReadOnlyCollection<ExecutionEnvironment> GetPackageManagerExecutionEnvironments();
}
