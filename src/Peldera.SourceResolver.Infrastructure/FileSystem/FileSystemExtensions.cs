/*
 * Extension methods over the IFileSystem abstraction. The two reads log the path at debug level
 * before reading. The write logs nothing. DeleteFile catches only IO and access-denied errors.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Infrastructure.FileSystem;

/// <summary>
/// File reads and writes that log what they do; a failed delete is logged, not thrown.
/// </summary>
public static class FileSystemExtensions
{
    public static Task<string> ReadFileAsync(this IFileSystem fileSystem, string path, IExtendedLogger logger, CancellationToken cancellationToken)
    {
        logger.Debug($"Reading file {path}");
        return fileSystem.File.ReadAllTextAsync(path, cancellationToken);
    }

    public static string ReadFile(this IFileSystem fileSystem, string path, IExtendedLogger logger)
    {
        logger.Debug($"Reading file {path}");
        return fileSystem.File.ReadAllText(path);
    }

    /// <summary>
    /// File.WriteAllText replaces an existing file's content rather than appending to it.
    /// </summary>
    public static void WriteFile(this IFileSystem fileSystem, string path, string content) => fileSystem.File.WriteAllText(path, content);

    public static void DeleteFile(this IFileSystem fileSystem, string path, IExtendedLogger logger)
    {
        try
        {
            fileSystem.File.Delete(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Other exceptions, such as ArgumentException for a malformed path, are not caught and
            // still propagate.
            logger.Warning($"Unable to delete file {path}", e);
        }
    }
}
