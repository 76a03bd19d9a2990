/*
 * Declares where reports go and which types, contents and extensions to produce, each list coming
 * from a comma-separated option.
 */
using System.Collections.Generic;
using ScaAppClient.ServiceClients.ReportExporter.Enums;

namespace ScaResolver.CommandLineArgs.Reports;

/// <summary>
/// Flags of the reports
/// </summary>
public interface IReportsConfigurationFlags
{
    string ReportPath { get; }
    IEnumerable<ReportType> ReportType { get; }
    IEnumerable<string> ReportContent { get; }
    IEnumerable<string> ReportExtension { get; }
}
