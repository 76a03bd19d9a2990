/*
 * Declares two fingerprint kinds; Sha1 is the zero value and so the default.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

public enum FingerprintType
{
    Sha1,
    JavascriptSha1
}
