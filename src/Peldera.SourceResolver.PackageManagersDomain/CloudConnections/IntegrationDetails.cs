/*
 * Holds a username, password and URL for one integration; IsEmpty is true only when all three are
 * null or empty.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.CloudConnections;

public sealed record IntegrationDetails(string Username, string Password, string Url)
{
    public static IntegrationDetails Empty => new(string.Empty, string.Empty, string.Empty);

    public bool IsEmpty() => string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password) && string.IsNullOrEmpty(Url);
}
