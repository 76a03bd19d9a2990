/*
 * Lists the files directly inside a folder that match a pattern, returning an empty sequence when
 * the folder does not exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScaResolver.Utils;

public class FileSystem : IFileSystem
{
    public IEnumerable<string> EnumerateFiles(string path, string searchPattern)
    {
        return Directory.Exists(path)
            ? Directory.EnumerateFiles(path, searchPattern)
            : Enumerable.Empty<string>();
    }
}
