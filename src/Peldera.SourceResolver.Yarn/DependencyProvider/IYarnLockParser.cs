/*
 * One lock file parser; callers ask ValidateFile before calling ParseFile.
 */
namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public interface IYarnLockParser
{
    Task<Dictionary<string, YarnPackageLockDependency>> ParseFile(string lockFilePath);
    Task<bool> ValidateFile(string lockFilePath);
}
