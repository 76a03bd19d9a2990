/*
 * Times asynchronous work and reports the duration as a timer metric. Each public method builds a
 * metric tagged with ProjectId, ScanId and TenantId from the scan arguments and adds its own
 * dimensions. It then hands the delegate to CollectExecutionTime, which awaits it and writes the
 * metric once, whether the delegate succeeds or throws. Durations are differences between
 * SourceResolverWatch.ElapsedMilliseconds readings.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Peldera.Logging.Metrics.Extensions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public sealed class ExecutionTimeCollector : IExecutionTimeCollector
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public ExecutionTimeCollector(IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _logger = logger;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public async Task<T> CollectExecutionTimeAsync<T>(Func<Task<T>> method, string metricName)
    {
        return await CollectExecutionTime(method, BuildMetric(metricName));
    }


    public async Task<T> CollectExecutionTimeForManifestFileAsync<T>(Func<Task<T>> method, string metricName, string manifestFile, string packageManager)
    {
        var metric = BuildMetric(metricName);
        // These keys are not among the three base keys, so adding them to the fresh dictionary
        // cannot collide.
        metric.Dimensions.Add("ManifestFile", manifestFile);
        metric.Dimensions.Add("PackageManager", packageManager);

        return await CollectExecutionTime(method, metric);
    }

    public async Task<T> CollectExecutionTimeForManifestFileByFlowAsync<T>(Func<Task<T>> method, string metricName, string manifestFile, string packageManager,
        bool isFallback = false)
    {
        var metric = BuildMetric(metricName);
        metric.Dimensions.Add("ManifestFile", manifestFile);
        metric.Dimensions.Add("PackageManager", packageManager);
        // The flag becomes a third extra dimension, Flow, with the value Fallback or Normal.
        var flowType = isFallback ? "Fallback" : "Normal";
        metric.Dimensions.Add("Flow", flowType);

        return await CollectExecutionTime(method, metric);
    }

    public async Task<T> CollectExecutionTimeForPackageManagerAsync<T>(Func<Task<T>> method, string metricName, Dictionary<string, string> dimensions)
    {
        var metric = BuildMetric(metricName);
        // A null map leaves just the three base dimensions; supplied entries are added to them.
        if (dimensions != null)
        {
            metric.Dimensions.AddRange(dimensions);
        }

        return await CollectExecutionTime(method, metric);
    }

    /// <summary>
    /// Each call builds a new metric with its own dimension dictionary and empty measurements, so
    /// no state is shared between timings.
    /// </summary>
    private IMetric BuildMetric(string metricName)
    {
        return new ExtendedMetric(metricName)
        {
            Dimensions = new Dictionary<string, string>
            {
                { "ProjectId", _scanArguments.ProjectId.ToString() },
                { "ScanId", _scanArguments.ScanId.ToString() },
                { "TenantId", _scanArguments.TenantId }
            },
            Measurements = new Dictionary<string, double>()
        };
    }

    /// <summary>
    /// Failures are still timed and written before the exception is logged at debug level and
    /// rethrown unchanged. The delegate's result is returned only after its metric is written.
    /// </summary>
    private async Task<T> CollectExecutionTime<T>(Func<Task<T>> method, IMetric metric)
    {
        var startTime = SourceResolverWatch.ElapsedMilliseconds;
        try
        {
            var result = await method.Invoke();
            WriteExecutionTimeMetricInMilliseconds(metric, startTime);
            return result;
        }
        catch (Exception ex)
        {
            WriteExecutionTimeMetricInMilliseconds(metric, startTime);
            _logger.Debug("Unhandled exception!", ex);
            throw;
        }
    }

    private void WriteExecutionTimeMetricInMilliseconds(IMetric metric, long startTime)
    {
        // Example: a start reading of 1200 ms and an end reading of 1750 ms give a value of 550
        // ms.
        var executionTime = SourceResolverWatch.ElapsedMilliseconds - startTime;

        metric.Value = executionTime;
        metric.Type = MetricType.Timer;

        _logger.WriteMetric(metric);
    }
}
