using Peldera.SastCorrelationInfra.Interfaces;

namespace ScaResolver.Configuration.Sast;

/// <summary>
/// This class is a stub for the SAST client configuration that is used in some services.
/// That's why it's implementing the interface ISastEnvironmentVariableNamesConfiguration and with this class, we are going to hit ApiHostSastClient service to avoid no registration dependency error. 
/// </summary>
public sealed class SastEnvironmentVariableNames : ISastEnvironmentVariableNames
{
    /// <inheritdoc />
    public string SastServerUrlKeyName => "surl";

    /// <inheritdoc />
    public string SastServerUserKeyName => "susr";

    /// <inheritdoc />
    public string SastProjectIdKeyName => "sproject";

    /// <inheritdoc />
    public string SastProjectNameKeyName => string.Empty;

    /// <inheritdoc />
    public string SastCredentialsTypeKeyName => "scredstype";

    /// <inheritdoc />
    public string SastCredentialsValueKeyName => "scredsval";
}
