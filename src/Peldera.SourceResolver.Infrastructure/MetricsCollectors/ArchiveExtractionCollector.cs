/*
 * Sends one archive-extraction count metric per call. The metric is tagged with the tenant,
 * project and scan identifiers from the current scan arguments, and its value is the budget's
 * extracted-file count.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics.Extensions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public sealed class ArchiveExtractionCollector : IArchiveExtractionCollector
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;

    public ArchiveExtractionCollector(IExtendedLogger logger, IScanArgumentsProvider scanArgumentsProvider)
    {
        _logger = logger;
        _scanArgumentsProvider = scanArgumentsProvider;
    }

    public void CollectArchiveExtractionMetrics(ExtractionBudget extractionBudget)
    {
        var scanArgs = _scanArgumentsProvider.GetScanArguments();

        // With no scan arguments there are no dimension values to attach, so the call returns
        // without sending anything.
        if (scanArgs == null)
        {
            return;
        }

        _logger.BuildMetric(MetricNames.ArchiveExtraction)
            .WithDimension("tenant", scanArgs.TenantId)
            .WithDimension("project", scanArgs.ProjectId.ToString())
            .WithDimension("scan_id", scanArgs.ScanId.ToString())
            .WithCountValue(extractionBudget.ExtractedFiles)
            .Send();
    }
}
