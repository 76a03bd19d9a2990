/*
 * The two file names pnpm resolution works with, found side by side in one directory.
 */
namespace Peldera.SourceResolver.Pnpm;

public static class Constants
{
    public const string ManifestFileName = "package.json";
    public const string LockFileName = "pnpm-lock.yaml";
}
