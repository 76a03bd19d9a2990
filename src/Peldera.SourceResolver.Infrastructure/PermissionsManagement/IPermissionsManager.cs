/*
 * Declares an asynchronous call that grants the given user context exclusive permissions on a
 * path.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure.PermissionsManagement;

public interface IPermissionsManager
{
    Task AssignExclusivePermissions(string path, IUserContext userContext);
}
