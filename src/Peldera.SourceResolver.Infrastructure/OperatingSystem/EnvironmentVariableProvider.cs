/*
 * Reads a process environment variable through an interface; an unset variable returns null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.Infrastructure.OperatingSystem;

[ExcludeFromCodeCoverage]
public sealed class EnvironmentVariableProvider : IEnvironmentVariableProvider
{
    public string GetEnvironmentVariable(string environmentVariable)
    {
        return Environment.GetEnvironmentVariable(environmentVariable);
    }
}
