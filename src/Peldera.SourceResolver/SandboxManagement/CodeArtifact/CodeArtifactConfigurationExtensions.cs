/*
 * Builds CodeArtifact addresses from configuration. For example, domain "d", account "a" and
 * region "r" give the host "d-a.d.codeartifact.r.amazonaws.com". The repository URL appends the
 * format and the repository, ending with a slash.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.SandboxManagement.CodeArtifact;

public static class CodeArtifactConfigurationExtensions
{
    public static string GetCodeArtifactHost(this ISourceResolverConfiguration configuration) =>
        $"{configuration.CodeArtifactDomain}-{configuration.CodeArtifactAccount}.d.codeartifact.{configuration.CodeArtifactRegion}.amazonaws.com";

    public static string GetCodeArtifactRepositoryUrl(this ISourceResolverConfiguration configuration) =>
        $"https://{configuration.GetCodeArtifactHost()}/{configuration.CodeArtifactFormat}/{configuration.CodeArtifactRepository}/";
}
