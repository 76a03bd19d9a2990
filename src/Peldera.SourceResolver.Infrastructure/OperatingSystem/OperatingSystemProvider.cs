/*
 * Reports the current operating system through RuntimeInformation. Each check is independent, so
 * all three return false on platforms other than Windows, macOS and Linux.
 */
using System.Runtime.InteropServices;

namespace Peldera.SourceResolver.Infrastructure.OperatingSystem;

public sealed class OperatingSystemProvider : IOperatingSystemProvider
{
    public bool IsWindows()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    }

    public bool IsMacOs()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    }

    public bool IsLinux()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    }
}
