namespace Peldera.SourceResolver.Infrastructure.OperatingSystem;

/// <summary>
/// Allows injecting platform-specific properties for testability
/// </summary>
public interface IOperatingSystemProvider
{
    bool IsWindows();
    bool IsMacOs();
    bool IsLinux();
}
