/*
 * Reads the "workspaces" value of the package.json. Each glob becomes a package.json include, or
 * an exclude when it starts with '!'. Matching starts from the package.json's directory, and only
 * full paths under the scan root are kept, leaving out that package.json itself. Each matched
 * file's content is read at collection time. Any other shape of "workspaces", whether missing, a
 * string, or an object without a "packages" array, gives an empty set.
 */
using System.IO.Abstractions;
using Microsoft.Extensions.FileSystemGlobbing;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.Yarn.Services;

/// <summary>
/// Finds the package.json files of the workspaces that a package.json's "workspaces" globs name (an array, or the
/// "packages" of an object), below that package.json's directory and inside the scanned folder.
/// </summary>
public sealed class WorkspacesCollector(IFileSystem fileSystem) : IWorkspacesCollector
{
    public IReadOnlySet<WorkspaceFile> CollectWorkspacesFiles(string workingDirectory, string currentDirectory, string originalFileContent)
    {
        var workspaces = JObject.Parse(originalFileContent)["workspaces"];
        var globs = workspaces is JObject ? workspaces["packages"] : workspaces;
        if (globs is not JArray)
        {
            return new HashSet<WorkspaceFile>();
        }

        var matcher = new Matcher();
        foreach (var glob in globs.Values<string>())
        {
            if (glob.StartsWith('!'))
            {
                // For example, "!packages/legacy/" becomes the exclude
                // "packages/legacy/package.json".
                matcher.AddExclude(glob[1..].TrimEnd('/') + "/package.json");
            }
            else
            {
                matcher.AddInclude(glob.TrimEnd('/') + "/package.json");
            }
        }

        // Package manifests inside node_modules are never taken as workspaces.
        matcher.AddExclude("**/node_modules/**");
        // The trailing '/' stops a sibling folder that shares the prefix, such as /scan-old beside
        // /scan, from passing the StartsWith test.
        var scanRoot = fileSystem.Path.GetFullPath(workingDirectory).TrimEnd('/') + "/";
        var ownFile = fileSystem.Path.GetFullPath(fileSystem.Path.Combine(currentDirectory, Constants.ManifestFileName));
        return matcher.GetResultsInFullPath(currentDirectory)
            .Select(fileSystem.Path.GetFullPath)
            .Where(path => path.StartsWith(scanRoot) && path != ownFile)
            .Select(path => new WorkspaceFile(path, fileSystem.File.ReadAllText(path)))
            .ToHashSet();
    }
}
