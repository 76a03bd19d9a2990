/*
 * Scans copies of the sample folders through Program.Main and checks lock-file trees for RubyGems,
 * pnpm and Yarn, and that two scans run at once in one container keep separate manifest sets. The
 * helpers here also serve the other scan tests. A sample is copied from the repository root into a
 * fresh temporary folder, the offline verb scans it and writes a results file beside it, and one
 * manifest's entry is picked out and turned into a map from each dependency's name@version to its
 * children's names.
 */
using System.Net;
using Autofac;
using GrpcRepostoreSourcesFetcher;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.ScaResolver.ManifestFiles;
using ScaResolver.Configuration;
using Xunit;

namespace ScaResolver.Tests;

/// <summary>
/// Runs the start on copies of the sample folders and reads the results file it writes. The scans share the
/// process's environment variables, so they run one after another in this class.
/// </summary>
[Collection("Process environment")]
public partial class OfflineScanTests
{
    /// <summary>
    /// Found once, by walking up from the test binaries to the folder holding ScaResolver.sln.
    /// </summary>
    internal static readonly string Root = FindRoot(AppContext.BaseDirectory);

    [Fact]
    public async Task RubyGemsScanListsTheLockFileTreeWithoutBundler()
    {
        var tree = await ScanTree(CopySample("rubygems"), "Gemfile");

        Assert.Contains("rack", tree["rack-protection@3.1.0"]);
        Assert.Contains("ruby2_keywords", tree["mustermann@3.0.0"]);
    }

    [Fact]
    public async Task PnpmScanListsTheV9LockFileTree()
    {
        var tree = await ScanTree(CopySample("pnpm"), "package.json");

        // Children keep the order that the results give them.
        Assert.Equal(["loose-envify", "react", "scheduler"], tree["react-dom@18.2.0"]);
        Assert.Contains("ms", tree["debug@4.3.4"]);
    }

    [Fact]
    public async Task YarnScanListsTheLockFileTree()
    {
        var tree = await ScanTree(CopySample("yarn"), "package.json");

        Assert.Equal(["ansi-styles", "supports-color"], tree["chalk@4.1.2"]);
        Assert.Equal(["has-flag"], tree["supports-color@7.2.0"]);
    }

    [Fact]
    public async Task ConcurrentScansEachKeepTheirOwnManifests()
    {
        // The program's own container, built with default configuration.
        await using var container = Program.CreateContainerBuilder(new ScaResolverConfiguration(), new ExtendedLogger(NullLogger.Instance)).Build();
        var providers = new List<IManifestFilesContextProvider>();
        // Each scan opens a child lifetime scope, and the handler records the manifest provider
        // resolved in it. The lock is needed because the scans run on separate threads.
        container.ChildLifetimeScopeBeginning += (_, scan) =>
        {
            lock (providers) providers.Add(scan.LifetimeScope.Resolve<IManifestFilesContextProvider>());
        };

        // Both scans start at once on pool threads.
        await Task.WhenAll(new[] { "pnpm", "yarn" }.Select(sample => Task.Run(() => container.Resolve<ISourceResolver>()
            .ScanProjectAsync(CopySample(sample), new ScanArguments { ScanTimeoutInSeconds = 60, ShouldResolveDependenciesLocally = true }, []))));

        // Each provider lists only its own scan's manifests. Both the lists and their members are
        // sorted, so finishing order does not matter.
        Assert.Equal(["package.json pnpm-lock.yaml", "package.json yarn.lock"],
            providers.Select(provider => string.Join(" ", provider.GetManifests().Select(manifest => manifest.RelativePath).Order())).Order());
    }

    internal static async Task<Dictionary<string, string[]>> ScanTree(string folder, string manifest, params string[] arguments) =>
        Tree(await ScanResult(folder, manifest, arguments));

    /// <summary>
    /// Single throws unless exactly one entry has that manifest path.
    /// </summary>
    internal static async Task<JToken> ScanResult(string folder, string manifest, params string[] arguments) =>
        (await Scan(folder, arguments))["DependencyResolutionResults"]!.Single(file => (string)file["PackageManagerFile"] == manifest);

    private static async Task<JObject> Scan(string folder, params string[] flags)
    {
        // results.json goes in the folder's parent, outside the scanned tree.
        var results = Path.Combine(folder, "..", "results.json");
        // Exit code 0 is required before the results are read.
        Assert.Equal(0, await Program.Main(["offline", "-s", folder, "-r", results, .. flags]));
        return JObject.Parse(await File.ReadAllTextAsync(results));
    }

    /// <summary>
    /// Keys are name@version, and ToDictionary throws if the same pair appears twice.
    /// </summary>
    internal static Dictionary<string, string[]> Tree(JToken result) =>
        result["Dependencies"]!.ToDictionary(dependency => $"{dependency["Name"]}@{dependency["Version"]}",
            dependency => dependency["Children"]!.Select(child => (string)child["Name"]).ToArray());

    /// <summary>
    /// mirrorOf * sends every repository to the url, by default the local Debian Maven repository
    /// folder.
    /// </summary>
    internal static void WriteMirrorSettings(string folder, string url = "file:///usr/share/maven-repo") => File.WriteAllText(Path.Combine(folder, "settings.xml"),
        $"<settings><mirrors><mirror><id>debian</id><mirrorOf>*</mirrorOf><url>{url}</url></mirror></mirrors></settings>");

    internal static string CopySample(string name)
    {
        var folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        foreach (var file in Directory.EnumerateFiles(Path.Combine(Root, "samples", name), "*", SearchOption.AllDirectories))
        {
            // Keeps each file's path relative to the sample and creates its folders first.
            var target = Path.Combine(folder, Path.GetRelativePath(Path.Combine(Root, "samples", name), file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        return folder;
    }

    /// <summary>An HTTP server on a free loopback port that gives every request the answer.</summary>
    internal static HttpListener Serve(Action<HttpListenerContext> answer)
    {
        var listener = new HttpListener { Prefixes = { $"http://localhost:{LocalRepostoreServer.FreePort()}/" } };
        listener.Start();
        _ = Task.Run(async () =>
        {
            // Answers one request at a time until the listener stops. The response is closed after
            // each answer, so the client gets a reply even when answer writes nothing.
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                answer(context);
                context.Response.Close();
            }
        });
        return listener;
    }

    /// <summary>
    /// Recurses towards the file system root; with no ScaResolver.sln on the way, the null parent
    /// makes Path.Combine throw.
    /// </summary>
    private static string FindRoot(string directory) =>
        File.Exists(Path.Combine(directory, "ScaResolver.sln")) ? directory : FindRoot(Path.GetDirectoryName(directory)!);
}
