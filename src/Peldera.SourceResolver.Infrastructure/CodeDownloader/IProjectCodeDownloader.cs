/*
 * Contract for fetching a scan's project archive and extracting it into a folder.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.CodeDownloader;

public interface IProjectCodeDownloader
{
    Task DownloadAndExtractCode(IScanArguments scanArguments, string projectFolderPath);
}
