/*
 * Shared names for the Maven resolver: manifest and settings file names, the dependency-tree
 * output file, and the language and package-manager labels.
 */
namespace Peldera.SourceResolver.Maven
{
    public static class Constants
    {
        public const string ManifestFileName = "pom.xml";
        public const string ConfigurationFileName = "settings.xml";
        public const string MavenDependencyTreeOutputFile = "dependency_tree.txt";
        public const string Language = "Java";
        public const string PackageManager = "Maven";
    }
}
