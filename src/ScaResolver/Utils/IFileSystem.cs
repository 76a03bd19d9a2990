/*
 * Declares one call that lists files under a path matching a pattern.
 */
using System.Collections.Generic;

namespace ScaResolver.Utils;

public interface IFileSystem
{
    IEnumerable<string> EnumerateFiles(string path, string searchPattern);
}
