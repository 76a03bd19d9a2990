// Stand-in for the report exporter client's ReportType enum (ScaAppClient, the maker's outside library).
namespace ScaAppClient.ServiceClients.ReportExporter.Enums;

public enum ReportType
{
    NotSet
}
