/*
 * Wraps a message and its inner exception as a ScanException of this specific type.
 */
namespace Peldera.SourceResolver.Infrastructure.CodeDownloader;

public sealed class ProjectBinariesDownloadException : ScanException
{
    public ProjectBinariesDownloadException(string message, Exception innerException) : base(message, innerException) { }
}
