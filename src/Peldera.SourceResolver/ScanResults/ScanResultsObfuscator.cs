/*
 * Wraps another IScanResultsProvider and replaces matching identifiers in scan results with hashes
 * before forwarding them. Each store call reads the scan arguments and feature flags. When the
 * flag is on and the project pattern is not blank, the pattern is compiled into RegexPattern and
 * the result is changed in place. Full stores hash package metadata, file paths and dependency
 * names, while delta stores hash only file paths; copying evidences passes straight through. Each
 * hash is SHA-256 of the value joined to the tenant id, and a hashed package name has its version
 * reset.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.ScanResults.Exceptions;

namespace Peldera.SourceResolver.ScanResults;
public sealed class ScanResultsObfuscator(
    IScanResultsProvider scanResultsProvider,
    IScanArgumentsProvider scanArgumentsProvider,
    IFeatureFlagsProvider featureFlagsProvider,
    IExtendedLogger logger)
    : IScanResultsProvider
{
    /// <summary>
    /// Stored in place of a hashed package's version, so the real version survives only inside the
    /// hash input.
    /// </summary>
    private const string DefaultVersion = "0.0.0";
    private const string ObfuscationError = "Error on obfuscate scan evidences";
    private const string ObfuscationDeltaError = "Error on obfuscate scan evidences for delta scan";
    /// <summary>
    /// Assigned at the start of each hashing store call and read by IsNotNullAndMatch, so the
    /// helpers below must run only after that assignment.
    /// </summary>
    private Regex RegexPattern { get; set; } = null!;

    public Task StoreEvidencesAsync(Guid scanId, SourceResolverResult scanResult)
    {
        try
        {
            var (scanArguments, featureFlags) = GetScanContext();
            
            // Skip obfuscation if it's disabled or the pattern is empty
            if (!featureFlags.ScaObfuscationEnabled ||
                string.IsNullOrWhiteSpace(scanArguments.ProjectSettings.ObfuscatePackagesPattern))
            {
                logger.Debug("Obfuscation is disabled or no obfuscate pattern defined, skipping obfuscation");
                return scanResultsProvider.StoreEvidencesAsync(scanId, scanResult);
            }

            RegexPattern = new Regex(scanArguments.ProjectSettings.ObfuscatePackagesPattern, RegexOptions.Compiled);
            Task scanMetadataTask = ObfuscateScanMetadata(scanResult.ScanMetadata, scanArguments.TenantId);
            Task fileMetadataTask = ObfuscateFileMetadata(scanResult.AnalyzedFiles, scanArguments.TenantId);
            Task dependencyResolutionResultTask =
                ObfuscateDependencyResolutionResult(scanResult.DependencyResolutionResults, scanArguments.TenantId);

            // The three helpers do their work synchronously while being called, so these tasks
            // have already finished here. A failure inside the async dependency walk is rethrown
            // by WaitAll as AggregateException and then wrapped by the catch.
            Task.WaitAll(scanMetadataTask, fileMetadataTask, dependencyResolutionResultTask);

            logger.Info("Successfully obfuscated scan evidences");

            // The inner store's task is returned without being awaited, so its failures reach the
            // caller unwrapped, unlike the delta path, which awaits inside the try.
            return scanResultsProvider.StoreEvidencesAsync(scanId, scanResult);
        }
        catch (Exception e)
        {
            logger.Error(ObfuscationError, e);
            throw new ObfuscationException(ObfuscationError, e);
        }
    }

    public async Task StoreEvidencesDeltaScanAsync(Guid scanId, SourceResolverResult scanResult)
    {
        try
        {
            var (scanArguments, featureFlags) = GetScanContext();
            
            // Skip obfuscation if it's disabled or the pattern is empty
            if (!featureFlags.ScaObfuscationEnabled ||
                string.IsNullOrWhiteSpace(scanArguments.ProjectSettings.ObfuscatePackagesPattern))
            {
                logger.Debug("Obfuscation is disabled or no obfuscate pattern defined, skipping obfuscation");
                await scanResultsProvider.StoreEvidencesDeltaScanAsync(scanId, scanResult);
                return;
            }

            
            RegexPattern = new Regex(scanArguments.ProjectSettings.ObfuscatePackagesPattern, RegexOptions.Compiled);
            // Delta stores hash only the analyzed file paths; package metadata and dependency
            // results are forwarded unchanged.
            await ObfuscateFileMetadata(scanResult.AnalyzedFiles, scanArguments.TenantId);

            logger.Info("Successfully obfuscated scan evidences for delta scan");

            await scanResultsProvider.StoreEvidencesDeltaScanAsync(scanId, scanResult);
        }
        catch (Exception e)
        {
            logger.Error(ObfuscationDeltaError, e);
            throw new ObfuscationException(ObfuscationDeltaError, e);
        }
    }

    public Task CopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId) => scanResultsProvider.CopyScanEvidencesDeltaScanAsync(sourceScanId, targetScanId);

    private (IScanArguments scanArguments, IFeatureFlags featureFlags) GetScanContext()
        => (scanArgumentsProvider.GetScanArguments(), featureFlagsProvider.GetFeatureFlags());

    private Task ObfuscateScanMetadata(ScanMetadata metadata, string tenantId)
    {
        if (IsNotNullAndMatch(metadata.PackageName) == false)
        {
            return Task.CompletedTask;
        }

        // The hash covers type, name and version, so one name at two versions gives two different
        // hashes. For example, type T, name lib and version 1.2.0 hash the text "T-lib-1.2.0:"
        // followed by the tenant id.
        metadata.PackageName = Obfuscate(PackageIdentifier(metadata.PackageType, metadata.PackageName, metadata.PackageVersion),
            tenantId);
        metadata.PackageVersion = DefaultVersion;

        return Task.CompletedTask;
    }

    /// <summary>
    /// A matching path is replaced whole by its hash; paths that don't match are left as they are.
    /// </summary>
    private Task ObfuscateFileMetadata(IReadOnlyCollection<FileMetadata> filesMetadata, string tenantId)
    {
        foreach (FileMetadata fileMetadata in filesMetadata)
        {
            if (IsNotNullAndMatch(fileMetadata.RelativePath))
            {
                fileMetadata.RelativePath = Obfuscate(fileMetadata.RelativePath, tenantId);
            }
        }

        return Task.CompletedTask;
    }

    private async Task ObfuscateDependencyResolutionResult(
        IReadOnlyCollection<DependencyResolutionResult> dependencyResolutionResults, string tenantId)
    {
        foreach (DependencyResolutionResult dependencyResolutionResult in dependencyResolutionResults)
        {
            // The manifest file path is hashed by itself, with no type or version prefix.
            if (IsNotNullAndMatch(dependencyResolutionResult.PackageManagerFile))
            {
                dependencyResolutionResult.PackageManagerFile = Obfuscate(dependencyResolutionResult.PackageManagerFile, tenantId);
            }

            await ObfuscateResolvedDependencies(dependencyResolutionResult.Dependencies, tenantId);
        }
    }

    private async Task ObfuscateResolvedDependencies(
        IEnumerable<ResolvedDependencyV1> resolvedDependencies, string tenantId)
    {
        foreach (var resolvedDependency in resolvedDependencies)
        {
            if (IsNotNullAndMatch(resolvedDependency.Id.Name))
            {
                resolvedDependency.Id.Name = Obfuscate(
                    PackageIdentifier(resolvedDependency.ResolvingModuleType.ToString(), resolvedDependency.Id.Name,
                        resolvedDependency.Id.Version), tenantId);
                resolvedDependency.Id.Version = DefaultVersion;
            }

            // Artifact id, group id and resolved URL are each hashed alone and change nothing else
            // on the dependency.
            if (IsNotNullAndMatch(resolvedDependency.AdditionalData.ArtifactId))
            {
                resolvedDependency.AdditionalData.ArtifactId = Obfuscate(resolvedDependency.AdditionalData.ArtifactId, tenantId);
            }

            if (IsNotNullAndMatch(resolvedDependency.AdditionalData.GroupId))
            {
                resolvedDependency.AdditionalData.GroupId = Obfuscate(resolvedDependency.AdditionalData.GroupId, tenantId);
            }

            if (IsNotNullAndMatch(resolvedDependency.AdditionalData.ResolvedUrl))
            {
                resolvedDependency.AdditionalData.ResolvedUrl = Obfuscate(resolvedDependency.AdditionalData.ResolvedUrl, tenantId);
            }

            // Children are hashed with the parent's module type, so a child gets the same hash
            // that a top-level dependency with that type, name and version would get.
            await ObfuscateChildDependency(resolvedDependency.Children, resolvedDependency.ResolvingModuleType.ToString(), tenantId);
        }
    }

    private Task ObfuscateChildDependency(IReadOnlyCollection<ResolvedDependencyId> children, string packageManager, string tenantId)
    {
        foreach (ResolvedDependencyId childDependency in children)
        {
            if (IsNotNullAndMatch(childDependency.Name))
            {
                childDependency.Name =
                    Obfuscate(PackageIdentifier(packageManager, childDependency.Name, childDependency.Version), tenantId);
                childDependency.Version = DefaultVersion;
            }
        }

        return Task.CompletedTask;
    }

    private string PackageIdentifier(string packageManager, string packageName, string packageVersion)
        => $"{packageManager}-{packageName}-{packageVersion}";

    /// <summary>
    /// Blank or whitespace values never match. IsMatch succeeds on a match anywhere in the value
    /// unless the pattern is anchored, so the pattern lib also matches my-lib-core.
    /// </summary>
    private bool IsNotNullAndMatch(string? input)
        => string.IsNullOrWhiteSpace(input) == false && RegexPattern.IsMatch(input);

    /// <summary>
    /// Adding the tenant id as salt makes one value hash differently per tenant while staying
    /// stable within a tenant. The 32-byte SHA-256 digest, formatted with x2, always becomes 64
    /// lowercase hex characters.
    /// </summary>
    private string Obfuscate(string input, string salt)
    {
        string saltedInput = input + ":" + salt;

        byte[] inputBytes = Encoding.UTF8.GetBytes(saltedInput);
        byte[] hashBytes = SHA256.HashData(inputBytes);

        StringBuilder builder = new();
        foreach (byte b in hashBytes)
        {
            builder.Append(b.ToString("x2"));
        }

        return builder.ToString();
    }
}
