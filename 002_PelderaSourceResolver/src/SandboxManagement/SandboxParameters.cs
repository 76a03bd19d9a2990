namespace Peldera.SourceResolver.SandboxManagement;

public sealed class SandboxParameters
{
}
