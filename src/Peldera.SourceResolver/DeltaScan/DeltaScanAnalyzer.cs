using System.Security.Cryptography;
using System.Text;
using Peldera.SourceResolver.Infrastructure.DeltaScan;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Interfaces.DeltaScan;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.DeltaScan;

/// <summary>
/// A scan may reuse a reference scan's results only when no configuration file is involved, since
/// those can change what the package managers resolve.
/// </summary>
public sealed class DeltaScanAnalyzer : IDeltaScanAnalyzer
{
    public Task<DeltaScanInfo> GetDeltaScanInfo(IScanArguments scanArguments, IReadOnlyCollection<FileMetadata> metadata,
        IReadOnlyCollection<ManifestResolvingConfiguration> dependencyResolutionConfigurations, List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata)
    {
        var deltaScanInfo = new DeltaScanInfo
        {
            TenantId = scanArguments.TenantId,
            ProjectId = scanArguments.ProjectId.ToString(),
            ScanId = scanArguments.ScanId.ToString()
        };
        deltaScanInfo.DeltaScanInfoDetails.PotentialDeltaScan = configurationFiles.Count == 0 && dependencyResolutionConfigurations.Count > 0;

        return Task.FromResult(deltaScanInfo);
    }

    /// <summary>
    /// SHA-256 over the sorted relative paths and SHA-1s of the manifests and configuration files.
    /// </summary>
    public static string GetHash(IEnumerable<FileMetadata> files) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n",
            files.OrderBy(file => file.RelativePath, StringComparer.Ordinal).Select(file => $"{file.RelativePath}:{file.Sha1}")))));
}
