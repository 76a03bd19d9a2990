/*
 * Returns the dependency-tree output path, dependency_tree.txt joined onto the given working
 * directory.
 */
using System.IO;

namespace Peldera.SourceResolver.Maven.FileSystemProvider
{
    internal sealed class MavenFileSystemProvider : IMavenFileSystemProvider
    {
        public string GetOutputFile(string workingDirectory)
        {
            return Path.Combine(workingDirectory, Constants.MavenDependencyTreeOutputFile);
        }
    }
}
