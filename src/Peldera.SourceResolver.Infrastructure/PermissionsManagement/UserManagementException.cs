using System;

namespace Peldera.SourceResolver.Infrastructure.PermissionsManagement;

/// <summary>
/// Indicates that there were problem changing user permissions
/// </summary>
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public sealed class UserManagementException : Exception
{
    public UserManagementException(string message) : base(message)
    {
    }
}
