/*
 * Pairs a manifest's path, relative to the working directory it was read from, with its in-memory
 * content.
 */
using System.IO;

namespace Peldera.SourceResolver.ScaResolver.ManifestFiles;

public readonly record struct ManifestFile(string RelativePath, MemoryStream FileContent)
{
    public static ManifestFile Create(string relativePath, MemoryStream fileContent)
    {
        return new(relativePath, fileContent);
    }
}
