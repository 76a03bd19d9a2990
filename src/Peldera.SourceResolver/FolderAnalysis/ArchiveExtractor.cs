/*
 * Works in rounds: the first round looks at every file under projectPath, and each later round
 * only at files inside the folders the round before extracted. Extract and WriteEntry share one
 * ExtractionBudget per archive, checking it before an entry is written and again for every block
 * read. GetArchiveType decides which files count as archives.
 */
using System.Formats.Tar;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Text;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// Extracts each archive of the scan's extract types into a folder beside it (its name with _extracted added),
/// then the archives found inside, down to the extract depth. Each archive has its own ExtractionBudget; one
/// that breaks it, or that cannot be read, is logged and left as it is. The folders are deleted with the
/// project context. Tar, tar.gz and tgz are read as tar archives, every other type as zip.
/// </summary>
public sealed class ArchiveExtractor(IFileSystem fileSystem, ISourceResolverConfiguration configuration, IExtendedLogger logger,
    IProjectContextProvider projectContextProvider)
{
    public const string ExtractedFolderSuffix = "_extracted";

    /// <summary>
    /// The archives extracted, by full path, with their type.
    /// </summary>
    public IReadOnlyDictionary<string, string> ExtractArchives(string projectPath, IScanArguments scanArguments)
    {
        // A non-empty list in the scan arguments wins. Otherwise the setting is split, so "zip,
        // jar" gives zip and jar, compared ignoring case.
        var types = scanArguments.ExtractArchives?.Count > 0
            ? scanArguments.ExtractArchives
            : configuration.ExtractArchives.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Patterns are matched against the path relative to projectPath with forward slashes. This
        // also covers files inside extracted folders, since those lie beside their archive.
        var excludePatterns = scanArguments.ExcludePatterns?.Patterns ?? [];
        var extracted = new Dictionary<string, string>();
        var files = fileSystem.Directory.EnumerateFiles(projectPath, "*", SearchOption.AllDirectories).ToList();
        // With depth 2, round 0 extracts the archives found in the project and round 1 those
        // inside them; archives a level deeper stay packed. A round that extracted nothing leaves
        // no files and ends the loop.
        for (var depth = 0; depth < (scanArguments.ExtractDepth ?? configuration.ExtractDepth) && files.Count > 0; depth++)
        {
            // Extract runs inside this query, so archives are extracted as ToList enumerates them,
            // and only those that succeed are kept.
            var archives = files.Where(path => !excludePatterns.Any(pattern =>
                    FileNameMatcher.IsMatch(fileSystem.Path.GetRelativePath(projectPath, path).Replace('\\', '/'), pattern)))
                .Select(path => (Path: path, Type: GetArchiveType(path, scanArguments.IncludeExtensionlessArchives)))
                .Where(archive => archive.Type != null && types.Contains(archive.Type, StringComparer.OrdinalIgnoreCase))
                .Where(archive => Extract(archive.Path, archive.Type)).ToList();
            archives.ForEach(archive => extracted[archive.Path] = archive.Type);
            files = archives.SelectMany(archive => fileSystem.Directory.EnumerateFiles(archive.Path + ExtractedFolderSuffix, "*", SearchOption.AllDirectories)).ToList();
        }

        // If there is no project context, nothing is registered. Under the same key, a later call
        // replaces the folders an earlier one registered.
        var folders = new DisposableFolders(extracted.Keys.Select(path => path + ExtractedFolderSuffix).ToList(), logger, fileSystem);
        projectContextProvider.GetProjectContext()?.AddOrUpdateContextValue("DELETE_EXTRACTED_ARCHIVES", () => folders, _ => folders);
        return extracted;
    }

    /// <summary>
    /// The file's extension (tar.gz for both), or for a file without one, with includeExtensionless, the kind of
    /// archive its first bytes show: zip, tar.gz or tar.
    /// </summary>
    public string GetArchiveType(string path, bool includeExtensionless)
    {
        var name = fileSystem.Path.GetFileName(path).ToLowerInvariant();
        // .tar.gz is tested first because GetExtension would return only gz. A name without an
        // extension, when extensionless archives are not included, yields an empty string.
        if (name.EndsWith(".tar.gz") || fileSystem.Path.HasExtension(name) || !includeExtensionless)
        {
            return name.EndsWith(".tar.gz") ? "tar.gz" : fileSystem.Path.GetExtension(name).TrimStart('.');
        }

        var header = new byte[262];
        using var stream = fileSystem.File.OpenRead(path);
        // The buffer is 262 bytes so it reaches the five-byte ustar magic at offset 257. Bytes
        // past a short file stay zero, so the zip and gzip tests simply fail, and the length test
        // keeps the tar test off them.
        var length = stream.ReadAtLeast(header, header.Length, throwOnEndOfStream: false);
        // Checks the zip local file header signature, then the gzip magic; a gzip file is reported
        // as tar.gz whatever it compresses.
        return header[0] == 'P' && header[1] == 'K' && header[2] == 3 && header[3] == 4 ? "zip"
            : header[0] == 0x1f && header[1] == 0x8b ? "tar.gz"
            : length >= header.Length && Encoding.ASCII.GetString(header, 257, 5) == "ustar" ? "tar"
            : null;
    }

    private bool Extract(string archivePath, string type)
    {
        // The trailing separator keeps WriteEntry's prefix test from accepting a sibling folder
        // such as a.zip_extracted2.
        var folder = fileSystem.Path.GetFullPath(archivePath + ExtractedFolderSuffix) + fileSystem.Path.DirectorySeparatorChar;
        var budget = new ExtractionBudget(configuration);
        try
        {
            using var stream = fileSystem.File.OpenRead(archivePath);
            if (type is "tar" or "tar.gz" or "tgz")
            {
                using var reader = new TarReader(type == "tar" ? stream : new GZipStream(stream, CompressionMode.Decompress));
                while (reader.GetNextEntry() is { } entry)
                {
                    // Directories, links and other entry types are skipped; WriteEntry creates the
                    // folders a file needs.
                    if (entry.EntryType is TarEntryType.RegularFile or TarEntryType.V7RegularFile)
                    {
                        WriteEntry(entry.DataStream ?? Stream.Null, entry.Length, folder, entry.Name, budget);
                        // Tar entry sizes are known only while reading, so the ratio is checked
                        // cumulatively: the budget's maximum minus what remains, against the
                        // archive file's length.
                        budget.EnsureRatioWithinLimit(budget.MaxAllowedSize - budget.Remaining, stream.Length);
                    }
                }
            }
            else
            {
                using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
                foreach (var entry in zip.Entries.Where(entry => !entry.FullName.EndsWith('/')))
                {
                    // Zip checks each entry's ratio from its recorded sizes before opening it.
                    budget.EnsureRatioWithinLimit(entry.Length, entry.CompressedLength);
                    using var entryStream = entry.Open();
                    WriteEntry(entryStream, entry.Length, folder, entry.FullName, budget);
                }
            }

            return true;
        }
        catch (Exception exception)
        {
            // Any exception lands here, including the IOException that WriteEntry throws for a
            // path outside the folder.
            logger.Warning($"Failed to extract the archive {archivePath}; it is analysed as it is.", exception);
            if (fileSystem.Directory.Exists(folder))
            {
                // Partly written output is removed and the archive is not recorded, so its folder
                // is neither searched in the next round nor registered for deletion.
                fileSystem.Directory.Delete(folder, recursive: true);
            }

            return false;
        }
    }

    private void WriteEntry(Stream entryStream, long length, string folder, string name, ExtractionBudget budget)
    {
        budget.CountExtractedFile();
        // The declared length is checked up front, while Consume counts the bytes actually read,
        // so data longer than declared still runs into the budget.
        budget.EnsureCanConsume(length);
        // GetFullPath resolves .. segments, so an entry named ../../x ends up outside the folder
        // and fails the prefix test.
        var path = fileSystem.Path.GetFullPath(fileSystem.Path.Combine(folder, name));
        if (!path.StartsWith(folder, StringComparison.Ordinal))
        {
            throw new IOException("Extracting file outside of destination directory is not allowed.");
        }

        fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(path)!);
        // FileMode.Create overwrites an earlier entry of the same name.
        using var fileStream = fileSystem.FileStream.New(path, FileMode.Create, FileAccess.Write);
        var buffer = new byte[81920];
        int bytesRead;
        while ((bytesRead = entryStream.Read(buffer, 0, buffer.Length)) > 0)
        {
            budget.Consume(bytesRead);
            fileStream.Write(buffer, 0, bytesRead);
        }
    }
}
