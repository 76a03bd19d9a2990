/*
 * Supplies the resolver engine's fixed settings and derives two values from the environment: an
 * access token read from BRIMEDOR_AUTH_TOKEN, and a service domain taken from that token's
 * ast-base-url claim. Both values sit behind Lazy, so the variable is read and the token decoded
 * at most once, on first access. The domain's factory reads the token's Lazy, so reading either
 * value ties the pair to the same token. IsBrimeDor is true only when the token and the decoded
 * domain are both non-empty. Every other property returns a constant that no input affects.
 */
using System;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace ScaResolver.Configuration.SourceResolver;

/// <summary>
/// Sca Resolver version of ISourceResolverConfiguration
/// </summary>
public class SourceResolverScaResolverConfiguration : ISourceResolverConfiguration
{
    private const string BrimeDorAuthTokenEnvVar = "BRIMEDOR_AUTH_TOKEN";
    private const string AstBaseUrlClaim = "ast-base-url";

    private readonly Lazy<string> _brimeDorAuthToken;
    private readonly Lazy<string> _brimeDorDomain;

    /// <summary>
    /// Initializes SourceResolverScaResolverConfiguration with default values
    /// </summary>
    public SourceResolverScaResolverConfiguration()
    {
        // A missing variable becomes an empty string, so BrimeDorAuthToken never returns null and
        // later checks only need IsNullOrEmpty.
        _brimeDorAuthToken = new Lazy<string>(() =>
            Environment.GetEnvironmentVariable(BrimeDorAuthTokenEnvVar) ?? string.Empty);
        // The factory reads _brimeDorAuthToken.Value, so reading BrimeDorDomain or IsBrimeDor also
        // triggers the environment read.
        _brimeDorDomain = new Lazy<string>(ExtractBrimeDorDomainFromToken);
    }

    /// <inheritdoc />
    public int SandboxMaximumWaitTime => 180;

    /// <inheritdoc />
    public int SandboxDelayTimeInSeconds => 3;

    /// <inheritdoc />
    public int SandboxShutdownDelayInSeconds => 60;

    /// <inheritdoc />
    public int ScanResultsClientTimeoutInSeconds => 10;

    /// <inheritdoc />
    public bool DisablePackageManagersProxy => false;

    /// <inheritdoc />
    public int ScanResultsClientNumberOfRetries => 3;

    /// <inheritdoc />
    public string ExtractArchives => string.Empty;

    /// <inheritdoc />
    public string ScanResultsApi => string.Empty;

    /// <inheritdoc />
    public int ScanResultsPostInChunks => 300;

    /// <inheritdoc />
    public double Heartbeat => 10;

    /// <inheritdoc />
    public int ExtractDepth => 1;

    /// <inheritdoc />
    public int DeltaScanTtlInDays => 7;

    /// <inheritdoc />
    public bool IsCloud => false;

    /// <inheritdoc />
    public bool IsBrimeDor => !string.IsNullOrEmpty(_brimeDorDomain.Value) && !string.IsNullOrEmpty(_brimeDorAuthToken.Value);

    /// <inheritdoc />
    public bool IsDependencyResolutionEnabled => true;

    /// <inheritdoc />
    public bool IsFedrampEnvironment => false;

    /// <inheritdoc />
    public string FingerprintExtensions => ".dll,.pdb,.exe,.sys,.jar,.jad,.js,.ts,.cjs,.mjs,.tsx,.vue,.es,.es6,.pl,.pm,.php,.tar.gz,.whl,.egg,.nuspec,.nupkg,.c,.h,.cpp,.hpp,.cc,.cxx,.a,.lib,.so";

    /// <inheritdoc />
    public string BrimeDorDomain => _brimeDorDomain.Value;

    /// <inheritdoc />
    public string CloudConnectionsGrpc => "https://invalid";

    /// <inheritdoc />
    public string LinkResolverGrpc => "https://invalid";

    /// <inheritdoc />
    public string RepostoreGrpc => "https://invalid";

    /// <inheritdoc />
    public string RegistriesConfigurationGrpc => "https://invalid";

    /// <inheritdoc />
    public string DeltaScanResolverApi => "https://invalid";

    /// <inheritdoc />
    public int DeltaScanResolverClientTimeoutInSeconds => 3;

    /// <inheritdoc />
    public int DeltaScanResolverClientNumberOfRetries => 3;

    /// <inheritdoc />
    public string DeltaScanResolverApiResource => "/api/sca/delta-scan-resolver";

    /// <inheritdoc />
    public string HashMatchingApi => "/api/sca/hash-matching";

    /// <inheritdoc />
    public string BrimeDorAuthToken => _brimeDorAuthToken.Value;

    /// <inheritdoc />
    public int GrpcPort => 0;

    /// <inheritdoc />
    public int GetExecutionEnvironmentTimeoutInSeconds => 0;

    /// <inheritdoc />
    public int GetExecutionEnvironmentConcurrencyLimit => 0;

    /// <inheritdoc />
    public bool UseCodeArtifact => false;

    /// <inheritdoc />
    public string CodeArtifactDomain => "invalid-domain";

    /// <inheritdoc />
    public string CodeArtifactAccount => "invalid-account";

    /// <inheritdoc />
    public string CodeArtifactRegion => "invalid-region";

    /// <inheritdoc />
    public string CodeArtifactFormat => "invalid-format";

    /// <inheritdoc />
    public string CodeArtifactRepository => "invalid-repository";

    /// <inheritdoc />
    public long MaxScanSize => 10737418240;

    /// <inheritdoc />
    public int MaxFileCount => 4000000;

    /// <inheritdoc />
    public float MaxExtractionRatio => 1000f;

    /// <summary>
    /// Decodes only the middle, payload segment of a JWT-shaped token and returns its ast-base-url
    /// claim, or an empty string whenever anything along the way fails.
    /// </summary>
    private string ExtractBrimeDorDomainFromToken()
    {
        var token = _brimeDorAuthToken.Value;
        if (string.IsNullOrEmpty(token))
            return string.Empty;

        try
        {
            // Decode JWT and extract ast-base-url claim
            var tokenParts = token.Split('.');
            // A JWT has the form header.payload.signature, so any other count of dot-separated
            // parts gives an empty domain, including a token with no dots.
            if (tokenParts.Length != 3)
                return string.Empty;

            // Add padding if necessary and replace URL-safe characters
            var payload = tokenParts[1];
            // Base64url drops the trailing '=' padding, so the length is restored to a multiple of
            // four: a 22-character payload (22 % 4 = 2) gets '==' and a 23-character one gets '='.
            // A remainder of 1 is never valid, so FromBase64String rejects it and the catch below
            // returns empty.
            var padding = payload.Length % 4;
            if (padding == 2)
                payload += "==";
            else if (padding == 3)
                payload += "=";

            // Maps the base64url alphabet back to the standard Base64 alphabet, which
            // Convert.FromBase64String requires.
            payload = payload.Replace('-', '+').Replace('_', '/');

            var bytes = Convert.FromBase64String(payload);
            var json = Encoding.UTF8.GetString(bytes);
            using var document = JsonDocument.Parse(json);
            
            // TryGetProperty throws if the payload's root is not a JSON object, and GetString
            // throws if the claim is neither a string nor null; the catch covers both cases.
            if (document.RootElement.TryGetProperty(AstBaseUrlClaim, out var astBaseUrlElement))
            {
                var astBaseUrl = astBaseUrlElement.GetString();
                // TrimEnd removes every trailing slash, not just one. A JSON null claim yields an
                // empty string.
                return astBaseUrl?.TrimEnd('/') ?? string.Empty;
            }
            
            return string.Empty;
        }
        catch
        {
            // Any failure in splitting, decoding or parsing ends here, so IsBrimeDor reads false
            // and no exception escapes the property getters.
            return string.Empty;
        }
    }
}
