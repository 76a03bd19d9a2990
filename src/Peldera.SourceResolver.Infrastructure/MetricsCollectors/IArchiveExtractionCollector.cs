/*
 * Reports metrics from the budget of an archive extraction, whether it succeeded or failed.
 */
namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public interface IArchiveExtractionCollector
{
    void CollectArchiveExtractionMetrics(ExtractionBudget extractionBudget);
}
