// Stand-in for the SAST correlation library's configuration interfaces (Peldera.SastCorrelationInfra, outside library).
namespace Peldera.SastCorrelationInfra.Interfaces;

public interface ISastEnvironmentVariableNames
{
    string SastServerUrlKeyName { get; }
    string SastServerUserKeyName { get; }
    string SastProjectIdKeyName { get; }
    string SastProjectNameKeyName { get; }
    string SastCredentialsTypeKeyName { get; }
    string SastCredentialsValueKeyName { get; }
}

public interface ISastClientConfiguration
{
    string SastProxyHost { get; }
    int ScanTimeoutInMinutes { get; }
    ISastEnvironmentVariableNames SastEnvironmentVariableNames { get; }
}
