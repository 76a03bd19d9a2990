/*
 * Supplies the Maven-specific values used by the shared configuration-file handling in
 * ConfigurationFileManager: the settings file name, the directory that holds it and the execution
 * environment they apply to. Every constructor dependency is passed straight to the base class.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;
using Peldera.SourceResolver.PackageManagersDomain.CxLink;

namespace Peldera.SourceResolver.Maven;

public sealed class MavenConfigurationManager(
    IntegrationsConfigurationMapper integrationsConfigurationMapper,
    IUserContextProvider userContextProvider,
    IFileSystem fileSystem,
    ICommandExecutor commandExecutor,
    ISourceResolverConfiguration sourceResolverConfiguration,
    IExtendedLogger logger,
    ICxLinkClient cxLinkClient,
    IConfigurationFileMetadataProvider configurationFileMetadataProvider,
    IFingerprintService fingerprintService)
    : ConfigurationFileManager(integrationsConfigurationMapper, userContextProvider, fileSystem, commandExecutor, sourceResolverConfiguration, logger, cxLinkClient, configurationFileMetadataProvider, fingerprintService)
{
    /// <summary>
    /// The name has no directory part; it pairs with the directory name returned below.
    /// </summary>
    public override string GetPackageManagerConfigurationFile()
    {
        return Constants.ConfigurationFileName;
    }

    public override string GetPackageManagerDirectory()
    {
        return ".m2";
    }

    /// <summary>
    /// The collection holds a single item, so this manager is tied to the Maven environment alone.
    /// </summary>
    public override IReadOnlyCollection<ExecutionEnvironment> GetPackageManagerExecutionEnvironments()
    {
        return [ExecutionEnvironment.Maven];
    }
}
