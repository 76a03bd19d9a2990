using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Interfaces.TempFolderManagement;

namespace Peldera.SourceResolver.TempFolderManagement;

/// <summary>
/// Makes a folder for this scan's temporary files under the system temp path; the folder is
/// deleted when the project context that holds it is disposed.
/// </summary>
public sealed class TempFolderCreator(IExtendedLogger logger, IOperatingSystemProvider operatingSystemProvider, IFileSystem fileSystem)
    : ITempFolderCreator
{
    public DisposableFolder CreateFolderForTemporaryFiles(IScanArguments scanArguments, string projectPath)
    {
        var path = fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), $"source-resolver-{scanArguments.ScanId:N}-{Guid.NewGuid():N}");
        return new DisposableFolder(path, logger, operatingSystemProvider, fileSystem).Create();
    }
}
