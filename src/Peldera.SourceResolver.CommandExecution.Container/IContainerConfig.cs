/*
 * Container execution settings, each with a declared default. They cover whether to run on
 * Kubernetes, the SourceResolverEcr string, a Docker group id, cert-manager trust bundle key names
 * and mount paths, and the package managers namespace. SourceResolverEcr is the only read-only
 * one.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.CommandExecution.Container;

public interface IContainerConfig {
    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool IsKubernetes { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string SourceResolverEcr { get; }

    /// <summary>
    /// Null by default, unlike the other strings, so callers must handle a missing group id.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
    string? DockerGroupId { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool CertManagerEnabled { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "trust-bundle")]
    string CertManagerConfigMapName { get; set; }


    /// <summary>
    /// The OpenSSL key and cert names share the default ca-certificates.crt, mounted under
    /// /etc/ssl/certs.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "ca-certificates.crt")]
    string CertManagerOpenSslKeyName { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "ca-certificates.crt")]
    string CertManagerOpenSslCertName { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "/etc/ssl/certs")]
    string CertManagerOpensslMountPath { get; set; }

    /// <summary>
    /// The Java settings mirror the OpenSSL trio, and the default Java mount path sits inside the
    /// OpenSSL one.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "bundle.jks")]
    string CertManagerJavaKeyName { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "cacerts")]
    string CertManagerJavaCertName { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "/etc/ssl/certs/java")]
    string CertManagerJavaMountPath { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = true)]
    bool IsDependencyResolutionEnabled { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "sca-package-managers")]
    string PackageManagersNamespace { get; set; }
}
