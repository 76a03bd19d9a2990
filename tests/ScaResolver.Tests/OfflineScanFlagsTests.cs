/*
 * Runs the offline scan with flags that change what it reads or reports: archive extraction by
 * type and depth, the compression-ratio limit, dropping dev dependencies, exit codes and printed
 * errors on failure, the logs folder, and SHA-1 hashes of manifests. Each test builds its project
 * in a temporary folder, runs Program.Main through Scan, and reads the results JSON.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ScaResolver.Tests;

/// <summary>
/// The offline flags that act after the scan arguments, each run through the start. Part of OfflineScanTests,
/// so these scans too run one after another.
/// </summary>
public partial class OfflineScanTests
{
    [Fact]
    public async Task ArchivesAreExtractedDownToTheDepthAndTheIncludedTypesListedAsTheyAre()
    {
        // The project folder itself is created below, when libs is made; gems.zip is built beside
        // it, outside the scanned tree.
        var folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "project");
        var gems = Path.Combine(folder, "..", "gems.zip");
        ZipFile.CreateFromDirectory(CopySample("rubygems"), gems);
        // bundle holds a copy of gems.zip and is packed into libs/bundle.tar.gz, which puts the
        // Gemfile two archives deep.
        var bundle = Directory.CreateDirectory(Path.Combine(folder, "..", "bundle")).FullName;
        File.Copy(gems, Path.Combine(bundle, "gems.zip"));
        Directory.CreateDirectory(Path.Combine(folder, "libs"));
        await using (var tarGz = new GZipStream(File.Create(Path.Combine(folder, "libs", "bundle.tar.gz")), CompressionLevel.Optimal))
        {
            await TarFile.CreateFromDirectoryAsync(bundle, tarGz, includeBaseDirectory: false);
        }
        // The same zip again, under a name with no extension.
        File.Copy(gems, Path.Combine(folder, "libs", "blob"));

        // Depth 2 reaches the zip inside the tar.gz, and only zip archives are listed as analysed
        // files.
        var results = await Scan(folder, "--extract-archives", "zip,tar.gz", "--extract-depth", "2", "--include-archive-files", "zip",
            "--include-extensionless-archives");

        var manifests = results["DependencyResolutionResults"]!.ToDictionary(result => (string)result["PackageManagerFile"],
            result => result["Dependencies"]!.Select(dependency => (string)dependency["Name"]).ToList());
        // Each archive's contents are scanned under the archive's path plus _extracted.
        Assert.Contains("rack-protection", manifests["libs/bundle.tar.gz_extracted/gems.zip_extracted/Gemfile"]);
        Assert.Contains("rack-protection", manifests["libs/blob_extracted/Gemfile"]);
        var files = results["AnalyzedFiles"]!.Select(file => (string)file["RelativePath"]).ToList();
        Assert.Contains("libs/bundle.tar.gz_extracted/gems.zip", files);
        // bundle.tar.gz is extracted but is not an included type, so it is not listed, while the
        // nested gems.zip is listed.
        Assert.DoesNotContain("libs/bundle.tar.gz", files);
        // Only the two archives remain in libs after the scan; the extracted folders are gone.
        Assert.Equal(["blob", "bundle.tar.gz"], Directory.EnumerateFileSystemEntries(Path.Combine(folder, "libs")).Select(Path.GetFileName).Order());
    }

    [Fact]
    public async Task AnArchiveOverTheCompressionRatioIsLeftAsItIs()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Directory.CreateTempSubdirectory().FullName, "project")).FullName;
        using (var zip = ZipFile.Open(Path.Combine(folder, "bomb.zip"), ZipArchiveMode.Create))
        {
            // 50,000,000 zero bytes compress to a tiny entry, which gives a very high ratio of
            // uncompressed to compressed size.
            await using var entry = zip.CreateEntry("zeros", CompressionLevel.SmallestSize).Open();
            await entry.WriteAsync(new byte[50_000_000]);
        }

        var results = await Scan(folder, "--extract-archives", "zip");

        // The archive is listed as it is, and nothing extracted is left beside it.
        Assert.Equal(["bomb.zip"], results["AnalyzedFiles"]!.Select(file => (string)file["RelativePath"]));
        Assert.Equal(["bomb.zip"], Directory.EnumerateFileSystemEntries(folder).Select(Path.GetFileName));
    }

    [Fact]
    public async Task IgnoreDevDependenciesDropsTheYarnDevDependency()
    {
        var results = await Scan(CopySample("yarn"), "--ignore-dev-dependencies");

        var names = results["DependencyResolutionResults"]!.Single()["Dependencies"]!.Select(dependency => (string)dependency["Name"]).ToList();
        Assert.Contains("chalk", names);
        // The sample's dev dependency ms is dropped while chalk stays.
        Assert.DoesNotContain("ms", names);
    }

    [Fact]
    public async Task FailuresPrintTheirMessageAndSetTheExitCode()
    {
        var folder = CopySample("pnpm");
        // An unterminated flow sequence, which a YAML parser cannot read.
        File.WriteAllText(Path.Combine(folder, "pnpm-lock.yaml"), "lockfileVersion: '9.0'\nimporters: [[[\n");
        var results = Path.Combine(folder, "..", "results.json");
        var error = new StringWriter();
        // Console.Error is captured for the printed messages and restored in finally.
        var standardError = Console.Error;
        Console.SetError(error);
        try
        {
            // A scan path that does not exist fails with 1.
            Assert.Equal(1, await Program.Main(["offline", "-s", Path.Combine(folder, "missing"), "-r", results]));
            // A failed manifest on its own still exits with 0.
            Assert.Equal(0, await Program.Main(["offline", "-s", folder, "-r", results]));
            // --break-on-manifest-failure turns the result into 1, and adding --bypass-exitcode on
            // the next line brings it back to 0.
            Assert.Equal(1, await Program.Main(["offline", "-s", folder, "-r", results, "--break-on-manifest-failure"]));
            Assert.Equal(0, await Program.Main(["offline", "-s", folder, "-r", results, "--break-on-manifest-failure", "--bypass-exitcode"]));
        }
        finally
        {
            Console.SetError(standardError);
        }

        Assert.Contains($"Could not find a part of the path '{Path.Combine(folder, "missing")}'.", error.ToString());
        Assert.Contains("Manifest resolution failed: package.json (NonParsable)", error.ToString());
        // Messages are printed without stack traces.
        Assert.DoesNotContain("   at ", error.ToString());
    }

    [Fact]
    public async Task LogsPathHoldsTheRunsLog()
    {
        // The logs folder does not exist before the scan.
        var logs = Path.Combine(Directory.CreateTempSubdirectory().FullName, "logs");

        await Scan(CopySample("yarn"), "--logs-path", logs);

        // Exactly one log file, and it records where the results were written.
        Assert.Contains("Results written to", File.ReadAllText(Assert.Single(Directory.GetFiles(logs))));
    }

    [Fact]
    public async Task DeltaScanHashesEachManifestsContent()
    {
        var folder = CopySample("yarn");
        // The payload segment is the base64 of a small JSON object with its padding trimmed, as in
        // a JWT. The token is set for this scan only and cleared in finally.
        var payload = Convert.ToBase64String("{\"ast-base-url\":\"http://localhost\"}"u8.ToArray()).TrimEnd('=');
        Environment.SetEnvironmentVariable("BRIMEDOR_AUTH_TOKEN", $"e30.{payload}.signature");
        try
        {
            var results = await Scan(folder);

            // The Sha1 field is the lowercase hex SHA-1 of the manifest's bytes on disk.
            Assert.Equal(Convert.ToHexStringLower(SHA1.HashData(File.ReadAllBytes(Path.Combine(folder, "package.json")))),
                (string)results["AnalyzedFiles"]!.Single(file => (string)file["RelativePath"] == "package.json")["Sha1"]);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRIMEDOR_AUTH_TOKEN", null);
        }
    }
}
