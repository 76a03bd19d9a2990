/*
 * Sends one count metric describing the tool and language environment a package manager ran in,
 * tagged with the tenant, project and scan id from scan arguments read once at construction. Each
 * of the nine descriptive values becomes a dimension only when it is neither null nor empty, so
 * absent details leave no blank dimensions.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics.Extensions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public sealed class ExecutionEnvironmentCollector : IExecutionEnvironmentCollector
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public ExecutionEnvironmentCollector(IExtendedLogger logger, IScanArgumentsProvider scanArgumentsProvider)
    {
        _logger = logger;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public void CollectExecutionEnvironmentMetrics(string packageManager,
        string packageManagerVersion,
        string additionalTool,
        string additionalToolVersion,
        string language,
        string languageVersion,
        string languageVersionDefault,
        string languageVersionConfiguration,
        string languageVersionNumber)
    {
         // The builder is kept in a local and extended by the conditional calls below, whose
         // return values are not used, and it is sent once at the end. ProjectId and ScanId are
         // converted with ToString, while TenantId is used as given.
         var executionEnvironmentMetric = _logger.BuildMetric(MetricNames.ExecutionEnvironment)
            .WithDimension("tenant", _scanArguments.TenantId)
            .WithDimension("project", _scanArguments.ProjectId.ToString())
            .WithDimension("scan_id", _scanArguments.ScanId.ToString());

        // Example: with only packageManager and language given, the metric carries five
        // dimensions: tenant, project, scan_id, package_manager and language.
        if (!string.IsNullOrEmpty(packageManager))
        {
            executionEnvironmentMetric.WithDimension("package_manager", packageManager);
        }
        
        if (!string.IsNullOrEmpty(packageManagerVersion))
        {
            executionEnvironmentMetric.WithDimension("package_manager_version", packageManagerVersion);
        }
        
        if (!string.IsNullOrEmpty(additionalTool))
        {
            executionEnvironmentMetric.WithDimension("additional_tool", additionalTool);
        }
        
        if (!string.IsNullOrEmpty(additionalToolVersion))
        {
            executionEnvironmentMetric.WithDimension("additional_tool_version", additionalToolVersion);
        }

        if (!string.IsNullOrEmpty(language))
        {
            executionEnvironmentMetric.WithDimension("language", language);
        }
        
        if (!string.IsNullOrEmpty(languageVersion))
        {
            executionEnvironmentMetric.WithDimension("language_version", languageVersion);
        }

        if (!string.IsNullOrEmpty(languageVersionDefault))
        {
            executionEnvironmentMetric.WithDimension("language_version_default", languageVersionDefault);
        }

        if (!string.IsNullOrEmpty(languageVersionConfiguration))
        {
            executionEnvironmentMetric.WithDimension("language_version_configuration", languageVersionConfiguration);
        }
        
        if (!string.IsNullOrEmpty(languageVersionNumber))
        {
            executionEnvironmentMetric.WithDimension("language_version_number", languageVersionNumber);
        }
        
        // Runs after all optional dimensions are added, so each call of this method sends exactly
        // one metric.
        executionEnvironmentMetric.WithCountValue().Send();
    }
}
