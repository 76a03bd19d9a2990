/*
 * Maps each package-manager execution environment to the container image it runs in and to the CA
 * certificate mount, if any, that its tools need. Matching is done on the runtime type through
 * switch type patterns. Environments that are not listed fall through to an empty image or to
 * Certificate.Empty. ContainerCommandExecutor treats an empty image as the signal to run the
 * command locally rather than in a container. Image and certificate settings come from the two
 * injected configuration objects.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Bower;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.CocoaPods;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Composer;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Cpan;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Gradle;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.GoModules;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Ivy;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Maven;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Npm;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Nuget;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Poetry;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Python;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.RubyGems;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Sbt;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.SwiftPm;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Uv;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Yarn;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;

public sealed class ExecutionEnvironmentDataProvider : IExecutionEnvironmentDataProvider
{
    private IPackageManagerImagesConfiguration _packageManagerImagesConfiguration;
    private IContainerConfig _containersConfig;

    public ExecutionEnvironmentDataProvider(IPackageManagerImagesConfiguration packageManagerImagesConfiguration,
        IContainerConfig containersConfig)
    {
        _packageManagerImagesConfiguration = packageManagerImagesConfiguration;
        _containersConfig = containersConfig;
    }

    /// <summary>
    /// Npm7, Npm6 and Lerna share the npm image, while each Gradle, Poetry and pip variant has its
    /// own setting. A new environment class needs its own arm here; without one it gets an empty
    /// string and its commands run locally.
    /// </summary>
    public string GetPackageManagerImage(ExecutionEnvironment executionEnvironment)
    {
        return executionEnvironment switch
        {
            Npm7 or Npm6 or Lerna => GetImage(executionEnvironment, _packageManagerImagesConfiguration.NpmImage),
            ExecutionEnvironments.Composer.Composer => GetImage(executionEnvironment, _packageManagerImagesConfiguration.ComposerImage),
            ExecutionEnvironments.Bower.Bower => GetImage(executionEnvironment, _packageManagerImagesConfiguration.BowerImage),
            ExecutionEnvironments.Maven.Maven => GetImage(executionEnvironment, _packageManagerImagesConfiguration.MavenImage),
            ExecutionEnvironments.CocoaPods.CocoaPods => GetImage(executionEnvironment, _packageManagerImagesConfiguration.CocoaPodsImage),
            ExecutionEnvironments.Cpan.Cpan => GetImage(executionEnvironment, _packageManagerImagesConfiguration.CpanImage),
            ExecutionEnvironments.GoModules.GoModules => GetImage(executionEnvironment, _packageManagerImagesConfiguration.GoModulesImage),
            ExecutionEnvironments.Ivy.Ivy => GetImage(executionEnvironment, _packageManagerImagesConfiguration.IvyImage),
            NugetDotnet10 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.NugetDotnet10Image),
            GradleJdk8 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.GradleJdk8Image),
            GradleJdk11 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.GradleJdk11Image),
            GradleJdk17 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.GradleJdk17Image),
            GradleJdk21 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.GradleJdk21Image),
            GradleJdk25 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.GradleJdk25Image),
            PoetryPython311 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.PoetryPython311Image),
            PoetryPython312 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.PoetryPython312Image),
            PoetryPython313 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.PoetryPython313Image),
            PoetryPython314 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.PoetryPython314Image),
            ExecutionEnvironments.Sbt.Sbt => GetImage(executionEnvironment, _packageManagerImagesConfiguration.SbtImage),
            ExecutionEnvironments.RubyGems.RubyGems => GetImage(executionEnvironment, _packageManagerImagesConfiguration.RubyImage),
            ExecutionEnvironments.Yarn.Yarn => GetImage(executionEnvironment, _packageManagerImagesConfiguration.YarnImage),
            PipPython27 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.PipPython27Image),
            PipPython311 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.PipPython311Image),
            PipPython312 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.PipPython312Image),
            PipPython313 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.PipPython313Image),
            PipPython314 => GetImage(executionEnvironment, _packageManagerImagesConfiguration.PipPython314Image),
            ExecutionEnvironments.SwiftPm.SwiftPm => GetImage(executionEnvironment, _packageManagerImagesConfiguration.SwiftPmImage),
            ExecutionEnvironments.Uv.Uv => GetImage(executionEnvironment, _packageManagerImagesConfiguration.UvImage),
            _ => string.Empty
        };
    }
    
    /// <summary>
    /// There are two certificate families. The OpenSSL path and name go to npm 6 and 7, .NET 10 and
    /// pip 3.11 to 3.14; the Java path and name go to Maven and every Gradle JDK variant. Every
    /// other environment gets Certificate.Empty, including Lerna even though it uses the npm image,
    /// and also PipPython27 and all Poetry variants.
    /// </summary>
    public Certificate GetCaCertificate(ExecutionEnvironment executionEnvironment)
    {
        return executionEnvironment switch
        {
            Npm7 or Npm6 or NugetDotnet10 or PipPython311 or PipPython312 or PipPython313 or PipPython314 =>
                new Certificate(_containersConfig.CertManagerOpensslMountPath, _containersConfig.CertManagerOpenSslCertName),
            ExecutionEnvironments.Maven.Maven or GradleJdk8 or GradleJdk11 or GradleJdk17 or GradleJdk21 or GradleJdk25 =>
                new Certificate(_containersConfig.CertManagerJavaMountPath, _containersConfig.CertManagerJavaCertName),
            _ => Certificate.Empty
        };
    }

    /// <summary>
    /// A non-empty configured image wins; otherwise the environment supplies its own default, built
    /// from the SourceResolverEcr setting. An empty configured value therefore selects the default
    /// and does not mark the environment as local.
    /// </summary>
    private string GetImage(ExecutionEnvironment executionEnvironment, string customImage)
    {
        if (!string.IsNullOrEmpty(customImage))
        {
            return customImage;
        }

        return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
    }
}

/// <summary>
/// Empty builds a new instance on each read, but record value equality makes any two instances with
/// the same path and name compare equal.
/// </summary>
public sealed record Certificate(string MountPath, string CertName)
{
    public static Certificate Empty => new Certificate(string.Empty, string.Empty);
}
