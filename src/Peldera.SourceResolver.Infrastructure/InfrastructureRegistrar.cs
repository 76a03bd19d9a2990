/*
 * Autofac module that maps each infrastructure interface to one implementation with a chosen
 * lifetime, then registers storage. Stateless helpers such as the file system, REST client and OS
 * provider are created per resolve; the context providers, feature flags, netrc parser and
 * archive-extraction collector are container-wide singletons; the netrc service, most collectors
 * and the JSON converter live once per lifetime scope. Storage reads IStorageConfig while the
 * container is being built.
 */
using Autofac;
using System.IO.Abstractions;
using JetBrains.Annotations;
using CxSca.Storage.Abstractions;
using CxSca.Storage.Abstractions.Null;
using Grpc.Net.Client;
using GrpcRepostoreSourcesFetcher;
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.CodeDownloader;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Decorators;
using Peldera.SourceResolver.Infrastructure.DeltaScanContextConfiguration;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.NetRc;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure
{
    [UsedImplicitly]
    public sealed class InfrastructureRegistrar : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            ArgumentNullException.ThrowIfNull(builder);

            builder.RegisterType<ClientProxyService>().As<IClientProxyService>().InstancePerDependency();

            builder.RegisterType<System.IO.Abstractions.FileSystem>().As<IFileSystem>().InstancePerDependency();

            builder.RegisterType<RestClient>().As<IRestClient>().InstancePerDependency();
            
            builder.RegisterType<OperatingSystemProvider>().As<IOperatingSystemProvider>().InstancePerDependency();
            
            builder.RegisterType<EnvironmentVariableProvider>().As<IEnvironmentVariableProvider>().InstancePerDependency();
            
            // Singletons are shared by every lifetime scope, so any state they hold is seen by all
            // resolves in the container.
            builder.RegisterType<UserContextProvider>().As<IUserContextProvider>().SingleInstance();
            
            builder.RegisterType<ScanArgumentsProvider>().As<IScanArgumentsProvider>().SingleInstance();

            builder.RegisterType<ProjectContextProvider>().As<IProjectContextProvider>().SingleInstance();

            builder.RegisterType<DeltaScanContextProvider>().As<IDeltaScanContextProvider>().SingleInstance();

            builder.RegisterType<EmbeddedResourceProvider>().As<IEmbeddedResourceProvider>().SingleInstance();

            builder.RegisterType<CancellationTokenProvider>().As<ICancellationTokenProvider>().SingleInstance();
            
            builder.RegisterType<FeatureFlagsProvider>().As<IFeatureFlagsProvider>().SingleInstance();

            builder.RegisterType<NetRcParser>().As<INetRcParser>().SingleInstance();

            // One instance per lifetime scope: resolves within the same scope share it, and a new
            // scope gets a fresh one, which keeps per-scope collected data apart.
            builder.RegisterType<NetRcService>().As<INetRcService>().InstancePerLifetimeScope();

            builder.RegisterType<ExecutionTimeCollector>().As<IExecutionTimeCollector>().InstancePerDependency();

            builder.RegisterType<ResultsDataCollector>().As<IResultsDataCollector>().InstancePerLifetimeScope();

            builder.RegisterType<DeltaScanCollector>().As<IDeltaScanCollector>().InstancePerLifetimeScope();

            builder.RegisterType<ExecutionEnvironmentCollector>().As<IExecutionEnvironmentCollector>().InstancePerLifetimeScope();

            // Unlike the other result collectors this one is a singleton, so its data spans every
            // lifetime scope.
            builder.RegisterType<ArchiveExtractionCollector>().As<IArchiveExtractionCollector>().SingleInstance();

            builder.RegisterType<CustomConverter>().As<ICustomConverter>().InstancePerLifetimeScope();

            builder.Register(context => new RepostoreSourcesFetcherService.RepostoreSourcesFetcherServiceClient(
                GrpcChannel.ForAddress(context.Resolve<ISourceResolverConfiguration>().RepostoreGrpc))).SingleInstance();

            builder.RegisterType<ProjectCodeDownloader>().As<IProjectCodeDownloader>().InstancePerDependency();

            RegisterStorage(builder);
        }

        private static void RegisterStorage(ContainerBuilder builder)
        {
            // The configuration object is read here during container building, so the storage
            // choice is fixed once the container is built.
            var storageConfig = builder.RegisterConfiguration<IStorageConfig>();

            if (!storageConfig.UseCloudStorage)
            {
                // With cloud storage off, both the default IStorageClient and the one named
                // MANIFESTS resolve to a NullStorageClient, each its own singleton; with it on,
                // the default client is the cloud storage client.
                builder.RegisterType<NullStorageClient>().As<IStorageClient>().SingleInstance();

                builder.RegisterType<NullStorageClient>().Named<IStorageClient>("MANIFESTS")
                    .SingleInstance();
            }
            else
            {
                builder.RegisterType<FolderStorageClient>().As<IStorageClient>().SingleInstance();
            }

            if (storageConfig.EnableCommandOutputStorage)
            {
                builder.RegisterDecorator<WriteToS3, ICommandExecutor>();
            }
        }
    }
}
