/*
 * Holds the netrc credentials file names for Unix (.netrc) and Windows (_netrc).
 */
namespace Peldera.SourceResolver.Infrastructure.NetRc;

public static class Constants
{
    public const string UnixCredentialsName = ".netrc";
    public const string WindowsCredentialsName = "_netrc";
}
