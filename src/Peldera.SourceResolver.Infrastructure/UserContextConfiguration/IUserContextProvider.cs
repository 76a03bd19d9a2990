/*
 * Declares set, get and reset for the current user context.
 */
namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

public interface IUserContextProvider
{
	void SetUserContext(IUserContext userContext);
	IUserContext GetUserContext();
	void ResetUserContext();
}
