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
/// Installs a package manager's configuration file found in the project (e.g. settings.xml, the one nearest the root)
/// into the user's package-manager directory (e.g. ~/.m2) when the project uses one of that package manager's
/// environments, and records the metadata of each such file. The user's own file is put back when the scan ends.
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
    IFingerprintService fingerprintService) : IConfigurationManager, IDisposable
{
    private string _installedFile;
    private string _userFileContent;

    public Task ApplyTransformations(string projectPath, IReadOnlyCollection<ExecutionEnvironment> allExecutionEnvironments,
        IReadOnlyCollection<string> allConfigurationFiles)
    {
        var configurationFiles = allConfigurationFiles.Where(file => fileSystem.Path.GetFileName(file) == GetPackageManagerConfigurationFile()).Distinct().ToList();
        if (configurationFiles.Count == 0 || !allExecutionEnvironments.Intersect(GetPackageManagerExecutionEnvironments()).Any())
        {
            return Task.CompletedTask;
        }

        foreach (var file in configurationFiles)
        {
            configurationFileMetadataProvider.AddConfigurationFileMetadata(fingerprintService.GetFileMetadata(projectPath, file));
        }

        var targetDirectory = fileSystem.Path.Combine(userContextProvider.GetUserContext().GetUserFilePath(), GetPackageManagerDirectory());
        var target = fileSystem.Path.Combine(targetDirectory, GetPackageManagerConfigurationFile());
        if (_installedFile is null)
        {
            _userFileContent = fileSystem.File.Exists(target) ? fileSystem.File.ReadAllText(target) : null;
            _installedFile = target;
        }

        fileSystem.Directory.CreateDirectory(targetDirectory);
        fileSystem.File.Copy(fileSystem.Path.Combine(projectPath, configurationFiles[0]), target, true);
        logger.Info($"Configuration file {configurationFiles[0]} installed in {targetDirectory}");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Puts the user's configuration file back, or removes the installed one when the user had none.
    /// </summary>
    public void Dispose()
    {
        if (_installedFile is null)
        {
            return;
        }

        if (_userFileContent is null)
        {
            fileSystem.File.Delete(_installedFile);
        }
        else
        {
            fileSystem.File.WriteAllText(_installedFile, _userFileContent);
        }

        logger.Info($"Configuration file {_installedFile} restored");
        _installedFile = null;
    }

    public abstract string GetPackageManagerConfigurationFile();

    public abstract string GetPackageManagerDirectory();

    public abstract IReadOnlyCollection<ExecutionEnvironment> GetPackageManagerExecutionEnvironments();
}
