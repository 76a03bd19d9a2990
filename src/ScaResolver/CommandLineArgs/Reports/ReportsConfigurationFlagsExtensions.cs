/*
 * Copies the report settings from the parsed flags into the configuration being built. The retry
 * count and the wait delay for finished reports are the exceptions: those two come from the
 * configuration file.
 */
using ScaResolver.Configuration;
using ScaResolver.Configuration.SourceResolver;
using ScaResolver.Utils;
using Peldera.Infra;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using System.Linq;

namespace ScaResolver.CommandLineArgs.Reports;

/// <summary>
/// Extensions to ReportsConfigurationFlags implying it can handle report configurations
/// </summary>
public static class ReportsConfigurationFlagsExtensions
{
    /// <summary>
    /// Handles all the reports flags and populating the configurations accordingly
    /// </summary>
    /// <param name="flags"></param>
    /// <param name="configurationsToBePopulated"></param>
    /// <param name="configurationFile"></param>
    public static void HandleReportsConfigurationFlags(this IReportsConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated, IScaResolverConfiguration configurationFile)
    {
        configurationsToBePopulated.ReportPath = flags.ReportPath;
        var reportTypes = flags.ReportType.EmptyIfNull().ToList();
        // NotSet is dropped only when several types are given. For example, [NotSet, X] becomes
        // [X], while a lone NotSet is kept as the single entry.
        if (reportTypes.Count > 1)
        {
            if (reportTypes.Any(x => x == ReportType.NotSet))
            {
                reportTypes.RemoveAll(x => x == ReportType.NotSet);
            }
        }
        configurationsToBePopulated.ReportType = reportTypes;
        configurationsToBePopulated.ReportContent = flags.ReportContent.EmptyIfNull().ToList();
        configurationsToBePopulated.ReportExtension = flags.ReportExtension.EmptyIfNull().ToList();
        // The report retry count and wait delay have no flag here and are copied straight from the
        // file.
        configurationsToBePopulated.ScanReportMaxRetries = configurationFile.ScanReportMaxRetries;
        configurationsToBePopulated.ScanReportWaitForFinishDelayInSeconds = configurationFile
            .ScanReportWaitForFinishDelayInSeconds;
    }
}
