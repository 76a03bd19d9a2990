/*
 * Operations over a list of Yarn config files: cleanup and proxy building.
 */
namespace Peldera.SourceResolver.Yarn.Services;

public interface IYarnConfig
{
    Task CleanYarnConfig(IEnumerable<string> configFiles);

    Task BuildProxies(IEnumerable<string> configFiles);
}
