using Autofac;
using GrpcRepostoreSourcesFetcher;
using Microsoft.Extensions.Logging.Abstractions;
using Peldera.FeatureFlags;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.CodeDownloader;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.ScaResolver;
using Xunit;

namespace ScaResolver.Tests;

public class ProjectCodeDownloaderTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)] // The scan's binaries are asked for too, and it has none.
    public async Task DownloaderFetchesTheScansSourcesAndExtractsTheEntriesWhosePathInTheArchiveTheFilterKeeps(bool filesGroupUpload)
    {
        var repostoreRoot = Directory.CreateTempSubdirectory().FullName;
        var scanId = Guid.NewGuid();
        foreach (var module in new[] { "app", "core" })
        {
            // The served layout is root, then scan id, then module, then pom.xml.
            Directory.CreateDirectory(Path.Combine(repostoreRoot, scanId.ToString(), module));
            await File.WriteAllTextAsync(Path.Combine(repostoreRoot, scanId.ToString(), module, "pom.xml"), "<project/>");
        }
        using var repostore = new LocalRepostoreServer(repostoreRoot);
        // Set before the configuration is loaded from the environment below.
        Environment.SetEnvironmentVariable("RepostoreGrpc", repostore.Address);
        var builder = new ContainerBuilder();
        builder.RegisterInstance<IExtendedLogger>(new ExtendedLogger(NullLogger.Instance));
        builder.RegisterInstance(ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>());
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<ScaResolverRegistrar>();
        // Registered after the modules, so under Autofac's rule that the last registration wins,
        // this evaluator replaces theirs.
        if (filesGroupUpload) builder.RegisterInstance<IContextFeatureFlagsEvaluator>(new ScanResultsProviderTests.FlagsOn());
        await using var container = builder.Build();
        container.Resolve<ICancellationTokenProvider>().SetScanCancellationToken(60);
        // The project folder does not exist yet; the downloader creates it.
        var projectFolder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "code");

        await container.Resolve<IProjectCodeDownloader>().DownloadAndExtractCode(
            new ScanArguments { ScanId = scanId, ReplaceWorkerProjectDownloadEnabled = true, ScanFilters = "app/**" }, projectFolder);

        // core/pom.xml is filtered out, which leaves only app/pom.xml, with its content unchanged.
        Assert.Equal(["app/pom.xml"], Directory.EnumerateFiles(projectFolder, "*", SearchOption.AllDirectories)
            .Select(file => Path.GetRelativePath(projectFolder, file)));
        Assert.Equal("<project/>", await File.ReadAllTextAsync(Path.Combine(projectFolder, "app", "pom.xml")));
        Environment.SetEnvironmentVariable("RepostoreGrpc", null);
    }
}
