/*
 * Implements the SAST client configuration interface with values fixed in code. The proxy host,
 * API version, retry counts, status interval, scan timeout and parallelism are expression-bodied
 * constants that no caller can change. The engine timeouts, the discovery switch and the start
 * timeout are plain auto-properties, so they stay at zero or false unless a caller assigns them.
 * OldResultsThresholdMinutes is init-only, so it can be changed only in an object initializer. The
 * unsupported-languages string starts as the single entry JavaScript. The environment variable
 * names object is created once per instance and is exposed through a get-only property.
 */
using Peldera.Infra;
using Peldera.SastCorrelationInfra.Interfaces;

namespace ScaResolver.Configuration.Sast;

/// <summary>
/// This class is a stub for the SAST client configuration that is used in some services.
/// That's why it's implementing the interface ISastClientConfiguration and with this class, we are going to hit ApiHostSastClient service to avoid no registration dependency error. 
/// </summary>
public sealed class SastClientConfiguration : ISastClientConfiguration
{
    /// <summary>
    /// Initializes <see cref="SastClientConfiguration"/>
    /// </summary>
    public SastClientConfiguration()
    {
        // The property has no setter, so this is its only assignment. The object it holds returns
        // fixed key names such as surl and susr.
        SastEnvironmentVariableNames = new SastEnvironmentVariableNames();
    }

    /// <summary>
    /// Host of the sast service
    /// </summary>
    public string SastProxyHost => "http://nohost";
    /// <summary>
    /// How many attempts are allowed to get results from SAST
    /// </summary>
    public int GetStatusAndResultsRetries => 3;

    /// <summary>
    /// Time between status checks on the sast results (both start of scan and final results)
    /// </summary>
    public int StatusCheckIntervalInSeconds => 1;

    /// <summary>
    /// The API version of the SAST Proxy
    /// </summary>
    public string SastProxyApiVersion => "v1";

    /// <summary>
    /// The maximum time to wait for a scan (includes the scan post, status checks and results fetch)
    /// </summary>
    public int ScanTimeoutInMinutes => 2;

    /// <summary>
    /// The maximum number of concurrent scans to allow
    /// </summary>
    public int ParallelScans => 1;

    /// <summary>
    /// The number of retries of the streaming operation to the SAST engine
    /// </summary>
    public int Retries => 1;

    /// <summary>
    /// The limit of date the newly received SAST results can be measured against and still be
    /// considered "initial analysis". If results are less than the limit, new SAST scan will be initiated.
    /// If they are more than the limit, we will use them in finding correlation.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true)]
    public int OldResultsThresholdMinutes { get; init; } = 0;

    /// <summary>
    /// SAST engine SendTimeout in minutes
    /// </summary>
    [ConfigurationOptions(AllowDefault = true)]
    public int EngineResultsSendTimeOut { get; set; }

    /// <summary>
    /// SAST engine ReceiveTimeout in minutes
    /// </summary>
    [ConfigurationOptions(AllowDefault = true)]
    public int EngineResultsReceiveTimeOut { get; set; }

    /// <summary>
    /// When True - Use the SAST Engine grpc server address obtained from the API response
    /// </summary>
    public bool UseSastEngineDiscovery { get; set; }

    /// <summary>
    /// The maximum time (in seconds) to wait for a start to scan operation
    /// </summary>
    public int StartScanTimeoutSeconds { get; set; }

    /// <summary>
    /// SastEnvironmentVariableNames 
    /// </summary>
    [ConfigurationOptions(AllowDefault = true)]
    public ISastEnvironmentVariableNames SastEnvironmentVariableNames { get; }

    /// <summary>
    /// Set of languages that sast won't scan for correlation based on comma separated list passed as configuration
    /// </summary>
    public string SastUnSupportedLanguagesString { get; set; } = "JavaScript";
}
