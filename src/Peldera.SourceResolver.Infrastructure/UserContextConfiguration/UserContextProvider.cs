/*
 * Holds the scan's user context for each async flow. GetUserContext returns null until
 * SetUserContext runs and again after ResetUserContext.
 */
namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

public sealed class UserContextProvider : IUserContextProvider
{
    private readonly AsyncLocal<IUserContext> _userContext = new();

    public void SetUserContext(IUserContext userContext) => _userContext.Value = userContext;

    public IUserContext GetUserContext() => _userContext.Value;

    public void ResetUserContext() => _userContext.Value = null;
}
