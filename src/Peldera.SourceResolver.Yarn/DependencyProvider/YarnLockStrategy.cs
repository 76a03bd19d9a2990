/*
 * Tries each injected parser in order and parses with the first whose ValidateFile accepts the
 * file.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public sealed class YarnLockStrategy(
    IEnumerable<IYarnLockParser> yarnLockParsers) : IYarnLockStrategy
{
    public async Task<Dictionary<string, YarnPackageLockDependency>> ParseFile(string lockFilePath)
    {
        foreach (var parser in yarnLockParsers)
        {
            if (await parser.ValidateFile(lockFilePath))
                return await parser.ParseFile(lockFilePath);
        }
            
        // Also thrown when no parsers are injected at all.
        throw new Exception("yarn lockfile is in a non supported version");
    }
}
