/*
 * Fills in Sha1 on the matching FileMetadata entries in place, hashing each through
 * IFingerprintService, so the caller's collection changes. DeltaScanAnalyzer.GetHash reads this
 * same field.
 */
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Interfaces.FingerprintsParser;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.DependenciesResolution;

/// <summary>
/// Fingerprints the analyzed files whose name ends in one of the configured extensions.
/// </summary>
public sealed class FingerprintsFileParser(ISourceResolverConfiguration configuration, IFingerprintService fingerprintService)
    : IFingerprintsFileParser
{
    public void AddFingerprints(string projectPath, IReadOnlyCollection<FileMetadata> metadata)
    {
        // The setting is comma separated, with blanks trimmed and empty parts dropped: " .json,
        // ,.lock " gives .json and .lock. An empty setting fingerprints nothing.
        var extensions = configuration.FingerprintExtensions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // This is a plain case-insensitive suffix test, so Package.JSON matches .json; a file that
        // matches two extensions is still hashed only once.
        foreach (var file in metadata.Where(file => extensions.Any(extension => file.RelativePath.EndsWith(extension, StringComparison.OrdinalIgnoreCase))))
        {
            file.Sha1 = fingerprintService.GetFileMetadata(projectPath, file.RelativePath).Sha1;
        }
    }
}
