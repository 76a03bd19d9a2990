/*
 * Reports the Maven execution environment when at least one scanned file is named pom.xml, and an
 * empty set otherwise; the base directory takes no part.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Maven;

[ExcludeFromCodeCoverage]
internal sealed class MavenExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IExtendedLogger _logger;

    public MavenExecutionEnvironmentAnalyzer(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // Any() stops at the first match, so the log entry is written once no matter how many
        // pom.xml files there are.
        if (GetManifests(relativeFilePaths).Any())
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Maven);
            return Task.FromResult<IEnumerable<ExecutionEnvironment>>(ExecutionEnvironment.Maven.ToSingleItemArray());
        }
        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private static IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        // Only the file-name part is compared, using EqualsIgnoreCase, so "module/POM.xml" matches
        // but "pom.xml.bak" does not.
        return relativeFilePaths.Where(filePath => Path.GetFileName(filePath).EqualsIgnoreCase(Constants.ManifestFileName));
    }
}
