/*
 * Ids are fixed at 0 instead of being read from the system. The user name comes from Environment.
 * The home folder comes from Environment, and temp and random names come from the IFileSystem
 * abstraction.
 */
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.CommandLine;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

/// <summary>
/// The user this process runs as: commands run unchanged, and its home and temp folders are the
/// process's own.
/// </summary>
public sealed class DefaultUserContext(IScanArguments scanArguments, IOperatingSystemProvider operatingSystemProvider, IFileSystem fileSystem)
    : IUserContext
{
    /// <summary>
    /// Returns 0 whatever account the process actually runs under; GroupId does the same.
    /// </summary>
    public ushort UserId => 0;
    public ushort GroupId => 0;
    public string Username => Environment.UserName;

    public AdaptedProcessInfo AdaptExecutionParams(string processName, string processArgs, IDictionary<string, string> environmentVariables) =>
        new(processName, processArgs, environmentVariables);

    public string GetUserFilePath() => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    public string GetUserTempPath() => fileSystem.Path.GetTempPath();

    /// <summary>
    /// With the real file system, GetTempFileName creates a zero-byte file on disk and returns its
    /// path. GetRandomFileName below only returns a name.
    /// </summary>
    public string GetTempFilePath() => fileSystem.Path.GetTempFileName();

    public string GetRandomFileName() => fileSystem.Path.GetRandomFileName();
}
