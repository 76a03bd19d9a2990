/*
 * Scan exception for failed project downloads or extraction; it keeps the cause.
 */
namespace Peldera.SourceResolver.Infrastructure.CodeDownloader;

public sealed class ProjectDownloadException : ScanException
{
    public ProjectDownloadException(string message, Exception innerException) : base(message, innerException) { }
}
