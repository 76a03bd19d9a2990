namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;

/// <summary>
/// Maps the cloud integrations of a tenant to package-manager configuration; nothing in this program reads a mapping.
/// </summary>
public sealed class IntegrationsConfigurationMapper;
