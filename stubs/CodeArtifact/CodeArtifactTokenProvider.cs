// Stand-in for the AWS CodeArtifact token service, which cannot be reached here: it answers with the token set in
// the CodeArtifactToken setting (an environment variable), and refuses when none is set, so a sandbox template is
// then written without CodeArtifact.
namespace Peldera.SourceResolver.SandboxManagement.CodeArtifact;

public sealed class CodeArtifactTokenProvider : ICodeArtifactTokenProvider
{
    public Task<string> GetAuthorizationTokenAsync(CancellationToken cancellationToken) =>
        Environment.GetEnvironmentVariable("CodeArtifactToken") is { Length: > 0 } token
            ? Task.FromResult(token)
            : throw new InvalidOperationException("No CodeArtifact token is set (CodeArtifactToken).");
}
