namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

/// <summary>
/// Allows interaction with the actual host file system, regardless of the implementation of IFileSystem (real or fake)
/// </summary>
public interface IUserFileSystem
{
    string GetTempFilePath();
    string GetRandomFileName();
}
