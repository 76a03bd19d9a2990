/*
 * Sets up the Autofac container to run scans locally. It pulls in the local command-executor and
 * source-resolver modules. It then registers local or empty implementations for cloud connections,
 * links, results, request headers and feature flags. MicroserviceRestClient gets its HttpClients
 * from DefaultHttpClientFactory and its headers from EmptyRequestHeadersCreator.
 */
using System.Net.Http;

using Autofac;

using Peldera.MicroserviceCommunication;
using Peldera.SourceResolver.CommandExecution.Local;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.CacheProvider;
using Peldera.SourceResolver.Infrastructure.PermissionsManagement;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.CloudConnections;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;
using Peldera.SourceResolver.PackageManagersDomain.CxLink;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Peldera.SourceResolver.ResultsManagement;
using Peldera.SourceResolver.ScaResolver.DeltaScan;
using Peldera.SourceResolver.ScaResolver.ManifestFiles;

namespace Peldera.SourceResolver.ScaResolver;

public sealed class ScaResolverRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<LocalCommandExecutorRegistrar>();

        builder
            .RegisterType<ScaResolverScanExecutor>()
            .AsImplementedInterfaces();

        // In Autofac the last registration of a service becomes its default, so the registrations
        // below replace any that this module makes for the same services. Those marked
        // IfNotRegistered instead give way to an earlier registration.
        builder.RegisterModule<SourceResolverRegistrar>();
        builder.RegisterType<EmptyCloudConnectionsClient>().As<ICloudConnectionsClient>().SingleInstance();
        builder.RegisterType<EmptyCxLinkClient>().As<ICxLinkClient>().SingleInstance();
        builder.RegisterType<ScaResolverContextProvider>().As<ISourceResolverContextProvider>().SingleInstance();
        builder.RegisterType<EmptyPermissionsManager>().As<IPermissionsManager>().SingleInstance();
        builder.RegisterType<EmptyConfigurationManager>().As<IConfigurationManager>().SingleInstance().IfNotRegistered(typeof(IConfigurationManager));
        // RegisterInstance shares this one decorator object with every component that resolves it.
        builder.RegisterInstance(new DistributedCacheProviderDecorator()).AsImplementedInterfaces();
        builder.RegisterType<FeatureFlagsEvaluatorStub>().AsImplementedInterfaces();

        builder.RegisterInstance(new ScaResolverConfiguration()).As<ISourceResolverConfiguration>().SingleInstance().IfNotRegistered(typeof(ISourceResolverConfiguration));
        // One provider per lifetime scope, so every ScaResolverStoreScans resolved in a scope adds
        // to the same manifest list that other readers in that scope see.
        builder.RegisterType<ManifestFilesContextProvider>().As<IManifestFilesContextProvider>().InstancePerLifetimeScope();

        builder.RegisterType<ScaResolverStoreScans>().As<IStoreScanFiles>().InstancePerDependency();
        builder.RegisterType<EmptyResultsManager>().As<IResultsManager>().SingleInstance();

        builder.RegisterType<DefaultHttpClientFactory>().As<IHttpClientFactory>().SingleInstance();
        builder.RegisterType<EmptyRequestHeadersCreator>().As<IRequestHeadersCreator>().SingleInstance();
        builder.RegisterType<MicroserviceRestClient>().As<IMicroserviceRestClient>().SingleInstance();
    }
}
