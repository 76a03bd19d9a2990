/*
 * Maps a working directory to the path of an output file.
 */
namespace Peldera.SourceResolver.Maven.FileSystemProvider;

internal interface IMavenFileSystemProvider
{
    string GetOutputFile(string workingDirectory);
}
