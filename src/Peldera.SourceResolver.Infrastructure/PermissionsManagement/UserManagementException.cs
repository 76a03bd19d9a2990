using System;
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.Infrastructure.PermissionsManagement;

/// <summary>
/// Indicates that there were problem changing user permissions
/// </summary>
[ExcludeFromCodeCoverage]
public sealed class UserManagementException : Exception
{
    public UserManagementException(string message) : base(message)
    {
    }
}
