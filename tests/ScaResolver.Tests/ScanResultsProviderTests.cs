/*
 * Exercises the registered IScanResultsProvider against LocalScanResultsServer, whose
 * Chunks(scanId, kind) returns the chunks posted for that scan. Build points the configuration at
 * the given address with a chunk size of two. It turns every feature flag on and sets tenant t1
 * with the package pattern ^secret. The tests cover a full store, a delta copy followed by a delta
 * store, and a store against a server that always answers 503. Result() supplies the same input
 * each time: three files, one resolution holding three dependencies, and two empty resolutions.
 */
using System.Net;
using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Context;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.ScanResults;
using Peldera.SourceResolver.ScanResults.Exceptions;
using Peldera.SourceResolver.ScaResolver;
using ScanResultsApi;
using Xunit;

namespace ScaResolver.Tests;

/// <summary>
/// Stores results through the registered IScanResultsProvider (under the obfuscator, flag on, pattern ^secret)
/// into the results API stand-in, two items a chunk where the client chunks (manifests, warnings; fingerprints and
/// dependencies go whole to the v2 routes).
/// </summary>
public class ScanResultsProviderTests
{
    /// <summary>
    /// Uses a fresh server and scan id, so only this test's posts are read.
    /// </summary>
    [Fact]
    public async Task StoreMapsTheResultAndLeavesChunkingToTheClientWithMatchingNamesHashed()
    {
        using var api = new LocalScanResultsServer();
        await using var container = Build(api.Address);
        var scanId = Guid.NewGuid();

        await container.Resolve<IScanResultsProvider>().StoreEvidencesAsync(scanId, Result());

        var chunks = api.Chunks(scanId, "dependencies");
        // All three dependencies arrive in one chunk despite the chunk size of two.
        Assert.Equal([3], chunks.Select(chunk => chunk.Count));
        var manifests = api.Chunks(scanId, "manifests");
        // Three manifests at two per chunk give chunks of 2 and 1. They are sorted because the
        // order of arrival is not asserted.
        Assert.Equal([1, 2], manifests.Select(chunk => chunk.Count).Order());
        var dependencies = chunks.SelectMany(chunk => chunk).ToDictionary(item => (string)item["Name"]);
        // secret-core matches ^secret, so its name is replaced by a 64-character value and it is
        // the only key of that length.
        var hashed = dependencies.Keys.Single(name => name.Length == 64);
        // The hashed dependency's version 2.0.0 is also replaced, by 0.0.0.
        Assert.Equal("0.0.0", (string)dependencies[hashed]["Version"]);
        Assert.Equal("1.0.0", (string)dependencies["app-lib"]["Version"]);
        // app-lib's child link uses the same hashed name and 0.0.0, so the links still match.
        Assert.Equal([$"{hashed}@0.0.0"], dependencies["app-lib"]["Children"]!.Select(child => (string)child));
        Assert.Equal(["app-lib@1.0.0"], dependencies[hashed]["Parents"]!.Select(parent => (string)parent));
        Assert.Equal("Success", (string)manifests.SelectMany(chunk => chunk).Single(item => (string)item["FilePath"] == "package.json")["Status"]);
        // The resolution's Message is posted as a warning.
        Assert.Equal("lock file is stale", (string)api.Chunks(scanId, "warnings").Single()[0]!["Message"]);
    }

    [Fact]
    public async Task DeltaStoreKeepsOnlyFingerprintsAndCopyGivesTheTargetTheSourcesEvidences()
    {
        using var api = new LocalScanResultsServer();
        await using var container = Build(api.Address);
        var provider = container.Resolve<IScanResultsProvider>();
        var (sourceScanId, targetScanId) = (Guid.NewGuid(), Guid.NewGuid());
        await provider.StoreEvidencesAsync(sourceScanId, Result());

        // Copy runs before the delta store, so the target already holds the source's dependencies.
        await provider.CopyScanEvidencesDeltaScanAsync(sourceScanId, targetScanId);
        await provider.StoreEvidencesDeltaScanAsync(targetScanId, Result());

        // The three dependencies on the target come from the copy.
        Assert.Equal(3, api.Chunks(targetScanId, "dependencies").Sum(chunk => chunk.Count));
        // The last fingerprints chunk is taken to be the one the delta store posted.
        var fingerprints = api.Chunks(targetScanId, "fingerprints").Last();
        // lib/a.js does not match ^secret, so its path and Sha1 stay as given.
        Assert.Equal(["lib/a.js", "ab12"], new[] { (string)fingerprints[0]!["FilePath"], (string)fingerprints[0]!["Value"] });
        // secret/b.js matches, so its path is replaced by 64 characters.
        Assert.Equal(64, ((string)fingerprints[1]!["FilePath"]).Length);

        // A results API that keeps failing fails the store, after the retries.
        using var failing = OfflineScanTests.Serve(context => context.Response.StatusCode = (int)HttpStatusCode.ServiceUnavailable);
        // The server's only listening prefix is used as the results API address.
        await using var failingContainer = Build(failing.Prefixes.Single());
        var failure = await Assert.ThrowsAsync<ObfuscationException>(() => failingContainer.Resolve<IScanResultsProvider>().StoreEvidencesDeltaScanAsync(targetScanId, Result()));
        // The HTTP failure is kept as the inner exception.
        Assert.IsType<HttpRequestException>(failure.InnerException);
    }

    /// <summary>
    /// Sets the two variables, loads the configuration from them, then clears them. Callers
    /// therefore get a container whose settings no longer depend on the process environment.
    /// </summary>
    private static IContainer Build(string address)
    {
        Environment.SetEnvironmentVariable("ScanResultsApi", address);
        // A chunk size of 2 is what splits three manifests into 2 and 1.
        Environment.SetEnvironmentVariable("ScanResultsPostInChunks", "2");
        var builder = new ContainerBuilder();
        builder.RegisterInstance<IExtendedLogger>(new ExtendedLogger(NullLogger.Instance));
        var configuration = ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>();
        // Read now, so the values stay once the variables are cleared.
        Assert.Equal(2, configuration.ScanResultsPostInChunks);
        Assert.Equal(address, configuration.ScanResultsApi);
        builder.RegisterInstance(configuration);
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<ScaResolverRegistrar>();
        // Registered after the modules, so Autofac resolves this evaluator and every flag reads
        // "on".
        builder.RegisterInstance<IContextFeatureFlagsEvaluator>(new FlagsOn());
        var container = builder.Build();
        // Set after Build, since the provider comes from the container. The pattern ^secret
        // decides which names and paths are hashed.
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments
        {
            TenantId = "t1", ProjectSettings = new ProjectSettings { ObfuscatePackagesPattern = "^secret" }
        });
        // Cleared so other tests do not see these values.
        Environment.SetEnvironmentVariable("ScanResultsApi", null);
        Environment.SetEnvironmentVariable("ScanResultsPostInChunks", null);
        return container;
    }

    /// <summary>
    /// Two files carry a Sha1 and package.json does not. The two extra empty resolutions bring the
    /// manifests to three.
    /// </summary>
    private static SourceResolverResult Result() => new()
    {
        AnalyzedFiles = [new FileMetadata { RelativePath = "lib/a.js", Sha1 = "ab12" }, new FileMetadata { RelativePath = "secret/b.js", Sha1 = "cd34" },
            new FileMetadata { RelativePath = "package.json" }],
        DependencyResolutionResults =
        [
            new DependencyResolutionResult
            {
                // app-lib names secret-core as a child, which gives the parent link asserted in
                // the first test.
                PackageManagerFile = "package.json", DependencyResolverStatus = DependencyResolverStatus.Success,
                Message = "lock file is stale",
                Dependencies =
                [
                    Dependency("app-lib", "1.0.0", new ResolvedDependencyId("secret-core", "2.0.0")),
                    Dependency("secret-core", "2.0.0"),
                    Dependency("left-pad", "1.3.0")
                ]
            },
            new DependencyResolutionResult { PackageManagerFile = "a/package.json" },
            new DependencyResolutionResult { PackageManagerFile = "b/package.json" }
        ]
    };

    /// <summary>
    /// Builds a dependency with empty additional data and the given children as its only links.
    /// </summary>
    private static ResolvedDependencyV1 Dependency(string name, string version, params ResolvedDependencyId[] children) => new()
    {
        Id = new ResolvedDependencyId(name, version), AdditionalData = new ResolvedDependencyAdditionalData(), Children = children.ToList()
    };

    /// <summary>
    /// Answers "on" for every flag key.
    /// </summary>
    internal sealed class FlagsOn : IContextFeatureFlagsEvaluator
    {
        public string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context) => "on";
    }
}
