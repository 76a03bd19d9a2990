/*
 * Declares read-only service settings, each given a fallback through the ConfigurationOptions
 * attribute from Peldera.Infra. They cover sandbox timing, archive and scan size limits,
 * scan-results client settings, environment switches, fingerprint file extensions, remote service
 * endpoints and code-artifact repository details. Consumers can read these values through this
 * interface but cannot set them.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

public interface ISourceResolverConfiguration
{
    /// <summary>
    /// The maximum wait has no unit in its name, unlike the two delay settings below it, which are
    /// in seconds; the defaults are 600, 5 and 60.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 600)]
    int SandboxMaximumWaitTime { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 5)]
    int SandboxDelayTimeInSeconds { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 60)]
    int SandboxShutdownDelayInSeconds { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool DisablePackageManagersProxy { get; }
    
    /// <summary>
    /// A single string here, whereas IScanArguments.ExtractArchives is a collection of strings.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string ExtractArchives { get; }
    
    /// <summary>
    /// Non-nullable with a default of 1, while IScanArguments.ExtractDepth is nullable.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 1)]
    int ExtractDepth { get; }

    /// <summary>
    /// The default is the double literal 10d, which matches the property type.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 10d)]
    double Heartbeat { get; }

    /// <summary>
    /// AllowDefault is set but no DefaultValue is given, unlike every other member of this
    /// interface.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true)]
    string ScanResultsApi { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 10)]
    int ScanResultsClientTimeoutInSeconds { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 3)]
    int ScanResultsClientNumberOfRetries { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 300)]
    int ScanResultsPostInChunks { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 7)]
    int DeltaScanTtlInDays { get; }

    /// <summary>
    /// IsCloud defaults to true, while IsBrimeDor and IsFedrampEnvironment default to false.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = true)]
    bool IsCloud { get; }
    
    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool IsBrimeDor { get; }
    
    [ConfigurationOptions(AllowDefault = true, DefaultValue = true)]
    bool IsDependencyResolutionEnabled { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool IsFedrampEnvironment { get; }

    /// <summary>
    /// A comma-separated list of extensions, each with a leading dot. It includes the two-part
    /// suffix .tar.gz, which a check of only the text after the last dot would never match.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = ".dll,.pdb,.exe,.sys,.jar,.jad,.js,.ts,.cjs,.mjs,.tsx,.vue,.es,.es6,.pl,.pm,.php,.tar.gz,.whl,.egg,.nuspec,.nupkg,.c,.h,.cpp,.hpp,.cc,.cxx,.a,.lib,.so")]
    string FingerprintExtensions { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "https://invalid/brimedor-domain")]
    string BrimeDorDomain { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "https://invalid/cloud-connections-grpc")]
    string CloudConnectionsGrpc { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "https://invalid/link-resolver-grpc")]
    string LinkResolverGrpc { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "https://invalid/repostore-grpc")]
    string RepostoreGrpc { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "https://invalid/registries-configuration-grpc")]
    string RegistriesConfigurationGrpc { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "https://invalid/delta-scan-resolver")]
    string DeltaScanResolverApi { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "https://invalid/hash-matching")]
    string HashMatchingApi { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 3)]
    int DeltaScanResolverClientTimeoutInSeconds { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 3)]
    int DeltaScanResolverClientNumberOfRetries { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "/delta-scan-resolver")]
    string DeltaScanResolverApiResource { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "invalid")]
    string BrimeDorAuthToken { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 5001)]
    int GrpcPort { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 120)]
    int GetExecutionEnvironmentTimeoutInSeconds { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 10)]
    int GetExecutionEnvironmentConcurrencyLimit { get; }

    /// <summary>
    /// UseCodeArtifact defaults to false, and the five CodeArtifact strings after it default to
    /// empty.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool UseCodeArtifact { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string CodeArtifactDomain { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string CodeArtifactAccount { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string CodeArtifactRegion { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string CodeArtifactFormat { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string CodeArtifactRepository { get; }

    /// <summary>
    /// 10737418240 is 10 × 1024³; the L suffix is needed because the value exceeds int.MaxValue
    /// (2147483647).
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 10737418240L)]
    long MaxScanSize { get; }

    /// <summary>
    /// 4_000_000 uses digit separators for four million and fits within int range.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 4_000_000)]
    int MaxFileCount { get; }

    /// <summary>
    /// 1_000f is a float literal of one thousand, which matches the float property.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 1_000f)]
    float MaxExtractionRatio { get; }

}
