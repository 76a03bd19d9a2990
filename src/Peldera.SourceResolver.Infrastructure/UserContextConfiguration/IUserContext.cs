using Peldera.SourceResolver.Infrastructure.CommandLine;

namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

/// <summary>
/// Represents the OS user that will execute the current process.
/// By default when running in a container the user will be root, however the user account can be changed to a host user.
/// </summary>
public interface IUserContext : ICommandExecutionInterceptor, IUserFileSystem
{
    ushort UserId { get; }
    ushort GroupId { get; }
    string Username { get; }

    string GetUserFilePath();
    string GetUserTempPath();
}
