using Newtonsoft.Json.Linq;
using Xunit;

namespace ScaResolver.Tests;

/// <summary>
/// Runs the start on copies of the sample folders and reads the results file it writes. The scans share the
/// process's environment variables, so they run one after another in this class.
/// </summary>
[Collection("Process environment")]
public class OfflineScanTests
{
    private static readonly string Root = FindRoot(AppContext.BaseDirectory);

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
    public async Task MavenScanReadsEachModulesTreeAndStoresTheCommandOutputWhenAsked()
    {
        var folder = CopySample("maven");
        // A stand-in mvn answers the version check; the trees it would write are already there, so they are read as they are.
        var bin = Directory.CreateDirectory(Path.Combine(folder, "..", "bin")).FullName;
        File.WriteAllText(Path.Combine(bin, "mvn"), "#!/bin/sh\necho 'Apache Maven 3.8.7 (x)'\necho ' Java version: 17.0.1, vendor'\n");
        File.SetUnixFileMode(Path.Combine(bin, "mvn"), (UnixFileMode)0b111_101_101);
        File.WriteAllText(Path.Combine(folder, "dependency_tree.txt"), "com.example:sample-parent:pom:1.0-SNAPSHOT\n");
        File.WriteAllText(Path.Combine(folder, "core", "dependency_tree.txt"), "com.example:core:jar:1.0-SNAPSHOT\n" +
            "\\- org.example:greeting:jar:1.0:compile\n   \\- org.example:words:jar:1.0:compile\n");
        File.WriteAllText(Path.Combine(folder, "app", "dependency_tree.txt"), "com.example:app:jar:1.0-SNAPSHOT\n" +
            "\\- com.example:core:jar:1.0-SNAPSHOT:compile\n   \\- org.example:greeting:jar:1.0:compile\n" +
            "      \\- org.example:words:jar:1.0:compile\n");
        var storage = Directory.CreateTempSubdirectory().FullName;
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", $"{bin}:{path}");
        Environment.SetEnvironmentVariable("UseCloudStorage", "true");
        Environment.SetEnvironmentVariable("EnableCommandOutputStorage", "true");
        Environment.SetEnvironmentVariable("STORAGE_ROOT", storage);
        try
        {
            var tree = await ScanTree(folder, "app/pom.xml");

            Assert.Equal(["org.example:greeting"], tree["com.example:core@1.0-SNAPSHOT"]);
            Assert.Equal(["org.example:words"], tree["org.example:greeting@1.0"]);
            Assert.False(File.Exists(Path.Combine(folder, "app", "dependency_tree.txt")));
            Assert.Contains(Directory.EnumerateFiles(storage, "*.txt", SearchOption.AllDirectories),
                file => File.ReadAllText(file).Contains("Command: mvn --version"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.SetEnvironmentVariable("UseCloudStorage", null);
            Environment.SetEnvironmentVariable("EnableCommandOutputStorage", null);
            Environment.SetEnvironmentVariable("STORAGE_ROOT", null);
        }
    }

    private static async Task<Dictionary<string, string[]>> ScanTree(string folder, string manifest)
    {
        var results = Path.Combine(folder, "..", "results.json");
        Assert.Equal(0, await Program.Main(["offline", "-s", folder, "-r", results]));

        var result = JObject.Parse(await File.ReadAllTextAsync(results))["DependencyResolutionResults"]!
            .Single(file => (string)file["PackageManagerFile"] == manifest);
        return result["Dependencies"]!.ToDictionary(dependency => $"{dependency["Name"]}@{dependency["Version"]}",
            dependency => dependency["Children"]!.Select(child => (string)child["Name"]).ToArray());
    }

    private static string CopySample(string name)
    {
        var folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        foreach (var file in Directory.EnumerateFiles(Path.Combine(Root, "samples", name), "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(folder, Path.GetRelativePath(Path.Combine(Root, "samples", name), file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        return folder;
    }

    private static string FindRoot(string directory) =>
        File.Exists(Path.Combine(directory, "ScaResolver.sln")) ? directory : FindRoot(Path.GetDirectoryName(directory)!);
}
