// Stand-in for the AWS CodeArtifact token service, which cannot be reached here: every token request is refused,
// so a sandbox template is written without CodeArtifact.
namespace Peldera.SourceResolver.SandboxManagement.CodeArtifact;

public sealed class CodeArtifactTokenProvider : ICodeArtifactTokenProvider
{
    public Task<string> GetAuthorizationTokenAsync(CancellationToken cancellationToken) =>
        throw new InvalidOperationException("No CodeArtifact token service is available.");
}
