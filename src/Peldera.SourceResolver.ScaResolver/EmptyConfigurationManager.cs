/*
 * A configuration manager that does nothing. ApplyTransformations completes at once without
 * touching the project, both path getters return an empty string, and the list of execution
 * environments is empty, so a caller gets no file, directory or environment to work with.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;

namespace Peldera.SourceResolver.ScaResolver;

/// <summary>
/// The attribute keeps these members out of code coverage figures.
/// </summary>
[ExcludeFromCodeCoverage]
public sealed class EmptyConfigurationManager : IConfigurationManager
{
    public Task ApplyTransformations(string projectPath, IReadOnlyCollection<ExecutionEnvironment> allExecutionEnvironments, IReadOnlyCollection<string> allConfigurationFiles)
    {
        return Task.CompletedTask;
    }

    public string GetPackageManagerConfigurationFile()
    {
        return string.Empty;
    }

    public string GetPackageManagerDirectory()
    {
        return string.Empty;
    }

    public IReadOnlyCollection<ExecutionEnvironment> GetPackageManagerExecutionEnvironments()
    {
        return [];
    }
}
