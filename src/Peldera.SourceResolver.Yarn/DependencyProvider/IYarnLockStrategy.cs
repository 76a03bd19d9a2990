/*
 * Single entry point that parses a yarn lock file into keyed dependencies.
 */
namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public interface IYarnLockStrategy
{
    Task<Dictionary<string, YarnPackageLockDependency>> ParseFile(string lockFilePath);
}
