/*
 * Declares reading one environment variable by name and returning its value as a string.
 */
namespace Peldera.SourceResolver.Infrastructure.OperatingSystem;

public interface IEnvironmentVariableProvider
{
    string GetEnvironmentVariable(string environmentVariable);
}
