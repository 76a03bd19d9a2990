/*
 * Implements IPermissionsManager by completing at once, leaving the path and the user context
 * untouched. Callers can await it like any other implementation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure.PermissionsManagement;

/// <summary>
/// Permissions manager used on non-WIN platforms
/// </summary>
[ExcludeFromCodeCoverage]
public sealed class EmptyPermissionsManager : IPermissionsManager
{
    public Task AssignExclusivePermissions(string path, IUserContext userContext)
    {
        return Task.CompletedTask;
    }
}
