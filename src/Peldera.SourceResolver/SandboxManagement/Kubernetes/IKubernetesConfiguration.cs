/*
 * Kubernetes settings for sandbox manifests. A blank image-pull secret makes the template manager
 * leave out the imagePullSecrets section.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.SandboxManagement.Kubernetes;

public interface IKubernetesConfiguration
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "sca-source-resolver-shared")]
    string SharedVolumeClaimName { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string ImagePullSecretName { get; }
}
