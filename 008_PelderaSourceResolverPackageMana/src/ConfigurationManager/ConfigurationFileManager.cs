using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.CxLink;

namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;

/// <summary>
/// Installs a package manager's configuration file found in the project (e.g. settings.xml) into the user's
/// package-manager directory (e.g. ~/.m2) when the project uses one of that package manager's environments.
/// </summary>
public abstract class ConfigurationFileManager(
    IntegrationsConfigurationMapper integrationsConfigurationMapper,
    IUserContextProvider userContextProvider,
    IFileSystem fileSystem,
    ICommandExecutor commandExecutor,
    ISourceResolverConfiguration sourceResolverConfiguration,
    IExtendedLogger logger,
    ICxLinkClient cxLinkClient,
    IConfigurationFileMetadataProvider configurationFileMetadataProvider,
    IFingerprintService fingerprintService) : IConfigurationManager
{
    public Task ApplyTransformations(string projectPath, IReadOnlyCollection<ExecutionEnvironment> allExecutionEnvironments,
        IReadOnlyCollection<string> allConfigurationFiles)
    {
        var configurationFile = allConfigurationFiles.FirstOrDefault(file => fileSystem.Path.GetFileName(file) == GetPackageManagerConfigurationFile());
        if (configurationFile is null || !allExecutionEnvironments.Intersect(GetPackageManagerExecutionEnvironments()).Any())
        {
            return Task.CompletedTask;
        }

        var targetDirectory = fileSystem.Path.Combine(userContextProvider.GetUserContext().GetUserFilePath(), GetPackageManagerDirectory());
        fileSystem.Directory.CreateDirectory(targetDirectory);
        fileSystem.File.Copy(fileSystem.Path.Combine(projectPath, configurationFile),
            fileSystem.Path.Combine(targetDirectory, GetPackageManagerConfigurationFile()), true);
        logger.Info($"Configuration file {configurationFile} installed in {targetDirectory}");
        return Task.CompletedTask;
    }

    public abstract string GetPackageManagerConfigurationFile();

    public abstract string GetPackageManagerDirectory();

    public abstract IReadOnlyCollection<ExecutionEnvironment> GetPackageManagerExecutionEnvironments();
}
