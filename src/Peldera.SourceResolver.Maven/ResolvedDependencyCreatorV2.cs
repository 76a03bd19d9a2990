/*
 * Maps Maven coordinates and flags onto a ResolvedDependencyV2, naming the dependency
 * group:artifact and keeping the two parts separately in its additional data.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Maven;

internal static class ResolvedDependencyCreatorV2
{
    /// <summary>
    /// For example, group com.example and artifact demo give the name com.example:demo. Several
    /// positional arguments are fixed to false or null whatever the input.
    /// </summary>
    public static ResolvedDependencyV2 CreateMaven(
        Guid nodeId,
        string groupId, 
        string artifactId, 
        string version,
        bool isDirect, 
        bool isDevelopment,
        bool potentialPrivate,
        ResolvingModuleType resolvingModuleType,
        bool isProvidedDependency) =>
        new(
            nodeId,
            $"{groupId}:{artifactId}",
            version, 
            isDirect, 
            isDevelopment, 
            resolvingModuleType,
            false,
            false,
            new ResolvedDependencyAdditionalData
            {
                ArtifactId =  artifactId,
                GroupId = groupId
            },
            null,
            null,
            potentialPrivate,
            false,
            isProvidedDependency
            );
}
