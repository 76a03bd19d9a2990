using Peldera.Infra;

namespace Peldera.SourceResolver.SandboxManagement;

public interface IEnvironmentConfiguration
{
    /// <summary>Comma-separated names of this process's environment variables copied into the sandbox container.</summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "ASPNETCORE_ENVIRONMENT")]
    string SandboxEnvironmentVariables { get; }
}
