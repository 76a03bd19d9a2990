/*
 * Configuration contract with one container image reference per package manager, and for several
 * tools one per runtime version, such as a JDK or Python release. Every property is read-only and
 * carries the same ConfigurationOptions settings: a default is allowed and its value is the empty
 * string. An image that is not configured is therefore declared to come through as an empty
 * string, not as null, and callers comparing against it should test for emptiness.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;

public interface IPackageManagerImagesConfiguration {
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string NpmImage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string ComposerImage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string BowerImage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string MavenImage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string CocoaPodsImage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string CpanImage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string GoModulesImage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string IvyImage { get; }

    /// <summary>
    /// Gradle images are keyed by JDK version, with one property each for 8, 11, 17, 21 and 25.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string GradleJdk8Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string GradleJdk11Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string GradleJdk17Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string GradleJdk21Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string GradleJdk25Image { get; }

    /// <summary>
    /// Poetry images are split by Python release, 311 through 314 as in the property names.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string PoetryPython311Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string PoetryPython312Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string PoetryPython313Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string PoetryPython314Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string RubyImage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string SbtImage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string YarnImage { get; }

    /// <summary>
    /// NuGet has a single image, named for .NET 10.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string NugetDotnet10Image { get; }

    /// <summary>
    /// Pip is the only tool here with a 27 variant alongside its 311 to 314 ones.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string PipPython27Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string PipPython311Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string PipPython312Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string PipPython313Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string PipPython314Image { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string SwiftPmImage { get; }

    /// <summary>
    /// This is the last image setting. A new package manager needs its own property with the same
    /// attribute so that it also defaults to empty.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string UvImage { get; }
}
