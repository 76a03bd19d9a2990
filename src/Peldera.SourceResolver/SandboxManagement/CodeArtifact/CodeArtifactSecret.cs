namespace Peldera.SourceResolver.SandboxManagement.CodeArtifact;

public static class CodeArtifactSecret
{
    /// <summary>Name of the per-scan Secret holding the CodeArtifact token, e.g. "rel-sr-ca-42".</summary>
    public static string GetSecretName(string releaseName, string internalExecutionId) =>
        releaseName + "sr-ca-" + internalExecutionId;
}
