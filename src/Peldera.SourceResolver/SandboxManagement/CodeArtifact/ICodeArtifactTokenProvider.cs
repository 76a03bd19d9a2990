/*
 * Supplies an authorization token for CodeArtifact, taking a cancellation token.
 */
namespace Peldera.SourceResolver.SandboxManagement.CodeArtifact;

public interface ICodeArtifactTokenProvider
{
    Task<string> GetAuthorizationTokenAsync(CancellationToken cancellationToken);
}
