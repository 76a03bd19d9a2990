/*
 * Sorts pom.xml paths by how many directory levels they have, shallowest first. Paths at the same
 * depth keep their input order, for example "pom.xml", then "a/pom.xml", then "a/b/pom.xml".
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.Maven;

internal static class MavenFilePathExtensions
{
    public static string[] OrderByPathHierarchy(this IEnumerable<string> pomFilePaths)
    {
        Ensure.That("pomFilePaths", pomFilePaths.All(x => x.Contains(Constants.ManifestFileName, StringComparison.CurrentCultureIgnoreCase)));

        return pomFilePaths
            .GroupBy(path => path.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries).Length)
            .OrderBy(x => x.Key)
            .SelectMany(x => x)
            .ToArray();
    }
}
