/*
 * Fingerprints one file: joins the project path and relative path, opens the file, and returns
 * that relative path, the stream's length in bytes and its lowercase hex SHA-1.
 */
using System.IO.Abstractions;
using System.Security.Cryptography;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

public sealed class FingerprintService(IFileSystem fileSystem) : IFingerprintService
{
    public FileMetadata GetFileMetadata(string projectPath, string relativePath)
    {
        var path = fileSystem.Path.Combine(projectPath, relativePath);
        using var stream = fileSystem.File.OpenRead(path);
        // The SHA-1 of 20 bytes becomes 40 lowercase hex characters.
        return new FileMetadata
        {
            RelativePath = relativePath,
            Size = stream.Length,
            Sha1 = Convert.ToHexStringLower(SHA1.HashData(stream))
        };
    }
}
