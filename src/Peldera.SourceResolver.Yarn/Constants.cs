/*
 * Fixed file names for the Yarn manifest, lock file and its two configuration file variants.
 */
namespace Peldera.SourceResolver.Yarn;

public static class Constants
{
    public const string ManifestFileName = "package.json";
    public const string LockFileName = "yarn.lock";
    public const string ConfigurationFileName = ".yarnrc";
    public const string ConfigurationFileNameYml = ".yarnrc.yml";
}
