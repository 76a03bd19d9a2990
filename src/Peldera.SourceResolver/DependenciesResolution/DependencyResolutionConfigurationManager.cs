/*
 * Forwards the project path, execution environments and configuration files unchanged to
 * IConfigurationManager.ApplyTransformations and returns its task, so every rule about order and
 * failure lies in that configuration manager.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;

namespace Peldera.SourceResolver.DependenciesResolution;

public sealed class DependencyResolutionConfigurationManager(IConfigurationManager configurationManager)
    : IDependencyResolutionConfigurationManager
{
    public Task ApplyConfigurations(string projectPath, IReadOnlyCollection<ExecutionEnvironment> executionEnvironments,
        IReadOnlyCollection<string> configurationFiles) =>
        configurationManager.ApplyTransformations(projectPath, executionEnvironments, configurationFiles);
}
