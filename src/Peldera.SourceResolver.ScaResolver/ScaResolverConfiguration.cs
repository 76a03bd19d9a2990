/*
 * Supplies fixed scan settings: every property returns a constant, so the object holds no state
 * and repeated reads always agree. The registrar adds one shared instance only when no other
 * ISourceResolverConfiguration is registered before it. IsBrimeDor is false here, so
 * ScaResolverScanExecutor skips both its delta-scan analysis and its reference-scan post when this
 * configuration is the one in use.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.ScaResolver;

[ExcludeFromCodeCoverage]
internal sealed class ScaResolverConfiguration : ISourceResolverConfiguration
{
    public int SandboxMaximumWaitTime => 180;

    public int SandboxDelayTimeInSeconds => 3;

    public int SandboxShutdownDelayInSeconds => 60;

    public int ScanResultsClientTimeoutInSeconds => 10;

    public bool DisablePackageManagersProxy => false;

    public int ScanResultsClientNumberOfRetries => 3;

    public string ExtractArchives => string.Empty;

    public string ScanResultsApi => string.Empty;

    public int ScanResultsPostInChunks => 300;

    public double Heartbeat => 10;

    public int ExtractDepth => 1;

    public int DeltaScanTtlInDays => 7;

    public bool IsCloud => false;

    public bool IsBrimeDor => false;

    /// <summary>
    /// This is the only one of the six boolean settings set to true; IsCloud, IsFedrampEnvironment,
    /// UseCodeArtifact, IsBrimeDor and DisablePackageManagersProxy are all false.
    /// </summary>
    public bool IsDependencyResolutionEnabled => true;

    public bool IsFedrampEnvironment => false;

    /// <summary>
    /// Comma-separated extensions, each with its leading dot, and no spaces between them; a
    /// compound suffix such as .tar.gz appears as a single item.
    /// </summary>
    public string FingerprintExtensions => @".dll,.pdb,.exe,.sys,.jar,.jad,.js,.ts,.cjs,.mjs,.tsx,.vue,.es,.es6,.pl,.pm,.php,.tar.gz,.whl,.egg,.nuspec,.nupkg,.c,.h,.cpp,.hpp,.cc,.cxx,.a,.lib,.so";

    public string BrimeDorDomain => "https://invalid";

    public string CloudConnectionsGrpc => "https://invalid";

    public string LinkResolverGrpc => "https://invalid";

    public string RepostoreGrpc => "https://invalid";

    public string RegistriesConfigurationGrpc => "https://invalid";

    public string DeltaScanResolverApi => "https://invalid";

    public string HashMatchingApi => "https://invalid";

    public int DeltaScanResolverClientTimeoutInSeconds => 3;

    public int DeltaScanResolverClientNumberOfRetries => 3;

    public string DeltaScanResolverApiResource => "/invalid";

    public string BrimeDorAuthToken => "invalid-token";

    public int GrpcPort => 9090;

    public int GetExecutionEnvironmentTimeoutInSeconds => 120;

    public int GetExecutionEnvironmentConcurrencyLimit => 10;

    public bool UseCodeArtifact => false;

    public string CodeArtifactDomain => "invalid-domain";

    public string CodeArtifactAccount => "invalid-account";

    public string CodeArtifactRegion => "invalid-region";

    public string CodeArtifactFormat => "invalid-format";

    public string CodeArtifactRepository => "invalid-repository";

    public long MaxScanSize => 10737418240L;

    public int MaxFileCount => 4000000;

    public float MaxExtractionRatio => 1000f;
}
