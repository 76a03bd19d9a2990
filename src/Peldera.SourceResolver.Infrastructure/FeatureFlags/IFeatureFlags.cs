/*
 * Read-only set of feature switches plus one integer, DeltaScanTtl. The downloader reads
 * FilesGroupUploadEnabled to choose repostore downloads and to fetch a second, binaries archive.
 */
namespace Peldera.SourceResolver.Infrastructure.FeatureFlags;

public interface IFeatureFlags
{
    bool SourceResolverJava17Enabled { get; }
    bool MavenTemplateEnabled { get; }
    bool DeltaScanEnabled { get; }
    int DeltaScanTtl { get; }
    bool LanguageVersionsEnable { get; }
    bool FilesGroupUploadEnabled { get; }
    bool RegistriesConfigurationEnabled { get; }
    bool ScaResolveNugetWithAssetFileEnabled { get; }
    bool UseQuickAnalysis { get; }
    bool ScaObfuscationEnabled { get; }
    bool ScaSecureSandbox { get; }
    bool ScaPnpmScanEnabled { get; }
    bool UvResolverEnabled { get; }
}
