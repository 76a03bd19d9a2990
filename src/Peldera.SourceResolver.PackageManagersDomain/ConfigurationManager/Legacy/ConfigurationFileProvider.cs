using System.IO.Abstractions;

namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Legacy;

/// <summary>
/// Finds a package manager's configuration file (e.g. settings.xml) at the project's root; null when the project has none.
/// </summary>
public sealed class ConfigurationFileProvider(IFileSystem fileSystem) : IConfigurationFileProvider
{
    public string GetConfigurationFilePath(string baseDirectory, string configurationFileName, ResolvingModuleType resolvingModuleType)
    {
        var configurationFilePath = fileSystem.Path.Combine(baseDirectory, configurationFileName);
        return fileSystem.File.Exists(configurationFilePath) ? configurationFilePath : null;
    }
}
