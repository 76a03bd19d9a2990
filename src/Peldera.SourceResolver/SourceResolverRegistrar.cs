/*
 * Registers the source resolver's services with Autofac when this module is loaded into a
 * ContainerBuilder. SourceResolver, TempFolderCreator, IntegrationsConfigurationMapper,
 * CodeArtifactTokenProvider and the in-memory delta scan client are each a single shared instance.
 * Most pipeline steps get a new instance per resolve, and the mediator and
 * ConfigurationFileMetadataProvider live once per lifetime scope. IScanResultsProvider resolves to
 * a decorator around ScanResultsProvider rather than to the provider itself.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using MediatR;
using Peldera.SourceResolver.DeltaScan;
using Peldera.SourceResolver.DependenciesResolution;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Legacy;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder.Builder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using Peldera.Infra;
using Peldera.SourceResolver.SandboxManagement;
using Peldera.SourceResolver.SandboxManagement.CodeArtifact;
using Peldera.SourceResolver.SandboxManagement.Docker;
using Peldera.SourceResolver.SandboxManagement.Kubernetes;
using Peldera.SourceResolver.ScaResolverResults;
using Peldera.SourceResolver.ScanResults;
using Peldera.SourceResolver.TempFolderManagement;

namespace Peldera.SourceResolver;

/// <summary>
/// Registers the scan's orchestration: the source resolver, its settings builder and the steps the
/// scan executor runs. The host registers the scan executor itself.
/// </summary>
public sealed class SourceResolverRegistrar : Module
{
    /// <summary>
    /// Autofac calls this when the module is registered, and each listed type needs its constructor
    /// dependencies registered somewhere in the container, or resolving it fails at runtime.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        // AsImplementedInterfaces exposes a type only through its interfaces, so consumers must
        // ask for an interface, not the class.
        builder.RegisterType<SourceResolver>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<ScanSettingsBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<TempFolderCreator>().AsImplementedInterfaces().SingleInstance();
        // The mediator resolves handlers through a service provider wrapping the lifetime scope it
        // was built in, so handlers come from that scope, and one mediator per scope keeps that
        // link.
        builder.Register(context => new Mediator(new AutofacServiceProvider(context.Resolve<ILifetimeScope>())))
            .As<IMediator>().InstancePerLifetimeScope();

        builder.RegisterType<FolderAnalyzer>().AsImplementedInterfaces().InstancePerDependency();
        // Registered AsSelf, so consumers depend on the ArchiveExtractor class itself.
        builder.RegisterType<ArchiveExtractor>().AsSelf().InstancePerDependency();
        builder.RegisterType<FingerprintService>().AsImplementedInterfaces().InstancePerDependency();
        // One instance per lifetime scope, so all consumers within a scope share it, unlike the
        // per-dependency steps around it.
        builder.RegisterType<ConfigurationFileMetadataProvider>().AsImplementedInterfaces().InstancePerLifetimeScope();
        builder.RegisterType<ConfigurationFileProvider>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<IntegrationsConfigurationMapper>().AsSelf().SingleInstance();
        builder.RegisterType<JsonFileParser>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<ScaResolverChecker>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<FingerprintsFileParser>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<PredictScanTimeService>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<ResolutionConfigurationGenerator>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<DependencyResolutionConfigurationManager>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<DependencyResolvingService>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<DependencyResolutionService>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<DependencyNodeManager>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<ResolutionResultsAggregator>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<DeltaScanAnalyzer>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<ScanResultsClient>().AsImplementedInterfaces().InstancePerDependency();
        // Registered only as IScanResultsProvider so the decorator on the next line wraps it; the
        // class itself cannot be resolved by its own type.
        builder.RegisterType<ScanResultsProvider>().As<IScanResultsProvider>().InstancePerDependency();
        // Consumers of IScanResultsProvider receive the decorator type named here, which Autofac
        // builds with the ScanResultsProvider instance as its inner IScanResultsProvider.
        builder.RegisterDecorator<ScanResultsObfuscator, IScanResultsProvider>();

        builder.RegisterConfiguration<IKubernetesConfiguration>();
        builder.RegisterConfiguration<IEnvironmentConfiguration>();
        builder.RegisterType<CodeArtifactTokenProvider>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<TemplateManager>().AsSelf().InstancePerDependency();
        builder.RegisterType<SecureTemplateManager>().AsSelf().InstancePerDependency();
        builder.RegisterType<SandboxWaiter>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<SandboxCreator>().AsImplementedInterfaces().InstancePerDependency();
        // A single instance, so every consumer in the container shares the same client.
        builder.RegisterType<InMemoryDeltaScanResolverPublicClient>().AsImplementedInterfaces().SingleInstance();
    }
}
