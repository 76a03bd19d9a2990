/*
 * Runs the offline scan on Maven projects through Program.Main, using the scan helpers of
 * OfflineScanTests, and checks the dependency trees, resolver status, failure message, private
 * marking and settings.xml handling in the results. The constructor saves HOME, PATH and
 * MAVEN_OPTS and points them at the test's own home and the stubs folder, and Dispose puts the
 * saved values back. Every test supplies a settings.xml whose mirror takes every repository,
 * either through WriteMirrorSettings or written out in full.
 */
using System.Text;
using Peldera.SourceResolver.PackageManagersDomain;
using Xunit;
using static ScaResolver.Tests.OfflineScanTests;

namespace ScaResolver.Tests;

/// <summary>
/// Runs the start on Maven projects with Debian's mvn and dependency plugin and the maven-resolver stand-in. The scan
/// installs settings.xml under $HOME/.m2 and mvn reads it from Java's user.home, so both point at a temporary home
/// (mvn keeps the shared local repository).
/// </summary>
[Collection("Process environment")]
public sealed class MavenScanTests : IDisposable
{
    /// <summary>
    /// {0} takes elements placed after the project's version, such as repositories or
    /// dependencyManagement, and {1} takes extra dependencies after commons-text. The text holds no
    /// other braces, which string.Format would read as placeholders.
    /// </summary>
    private const string CommonsTextPom = """
        <project xmlns="http://maven.apache.org/POM/4.0.0"><modelVersion>4.0.0</modelVersion>
          <groupId>x</groupId><artifactId>y</artifactId><version>1</version>{0}
          <dependencies>
            <dependency><groupId>org.apache.commons</groupId><artifactId>commons-text</artifactId><version>1.10.0</version></dependency>{1}
          </dependencies>
        </project>
        """;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh home.
    /// </summary>
    private readonly string _home = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Captured before the constructor changes them. A variable that was unset is saved as null,
    /// and setting null in Dispose removes it again.
    /// </summary>
    private readonly Dictionary<string, string> _environment = new[] { "HOME", "PATH", "MAVEN_OPTS" }
        .ToDictionary(name => name, Environment.GetEnvironmentVariable);

    public MavenScanTests()
    {
        Environment.SetEnvironmentVariable("HOME", _home);
        // user.home goes to the temporary home, while the local repository stays under the
        // original HOME, or under /root when HOME was unset.
        Environment.SetEnvironmentVariable("MAVEN_OPTS",
            $"-Duser.home={_home} -Dmaven.repo.local={Path.Combine(_environment["HOME"] ?? "/root", ".m2", "repository")}");
        // stubs/maven comes first, so commands there are found before any of the same name further
        // along PATH.
        Environment.SetEnvironmentVariable("PATH", $"{Path.Combine(Root, "stubs", "maven")}:{_environment["PATH"]}");
    }

    public void Dispose()
    {
        foreach (var (name, value) in _environment)
        {
            Environment.SetEnvironmentVariable(name, value);
        }
    }

    [Fact]
    public async Task MavenScanReadsEachModulesTreeAndStoresTheCommandOutputWhenAsked()
    {
        // The settings.xml mirror that the install step writes sends mvn to Debian's repository.
        var folder = CopySample("maven");
        WriteMirrorSettings(folder);
        var storage = Directory.CreateTempSubdirectory().FullName;
        // Turns on storing of command output in a temporary storage root for this test only; the
        // finally block clears the three variables so that later scans do not store.
        Environment.SetEnvironmentVariable("UseCloudStorage", "true");
        Environment.SetEnvironmentVariable("EnableCommandOutputStorage", "true");
        Environment.SetEnvironmentVariable("STORAGE_ROOT", storage);
        try
        {
            var tree = await ScanTree(folder, "app/pom.xml");

            // The app module's tree lists the core module as a node whose child is commons-text.
            Assert.Equal(["org.apache.commons:commons-text"], tree["com.example:core@1.0-SNAPSHOT"]);
            Assert.Equal(["org.apache.commons:commons-lang3"], tree["org.apache.commons:commons-text@1.10.0"]);
            // The tree file that mvn writes is not left in the module folder.
            Assert.False(File.Exists(Path.Combine(folder, "app", "dependency_tree.txt")));
            // Some stored text file records the mvn --version command.
            Assert.Contains(Directory.EnumerateFiles(storage, "*.txt", SearchOption.AllDirectories),
                file => File.ReadAllText(file).Contains("Command: mvn --version"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("UseCloudStorage", null);
            Environment.SetEnvironmentVariable("EnableCommandOutputStorage", null);
            Environment.SetEnvironmentVariable("STORAGE_ROOT", null);
        }
    }

    [Fact]
    public async Task UnreachableRepositoryTakesTheNativePathWithTheMissingDependencyAsPotentialPrivate()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        WriteMirrorSettings(folder);
        // The extra repository points at a closed port, and com.corp:secret exists in no reachable
        // repository.
        File.WriteAllText(Path.Combine(folder, "pom.xml"), string.Format(CommonsTextPom,
            "<repositories><repository><id>corp</id><url>http://127.0.0.1:9/maven</url></repository></repositories>",
            "<dependency><groupId>com.corp</groupId><artifactId>secret</artifactId><version>2.0</version></dependency>"));

        var result = await ScanResult(folder, "pom.xml");

        // The status is stored as a number, hence the cast through int.
        Assert.Equal(DependencyResolverStatus.Resolved, (DependencyResolverStatus)(int)result["DependencyResolverStatus"]!);
        Assert.Equal(["org.apache.commons:commons-lang3"], Tree(result)["org.apache.commons:commons-text@1.10.0"]);
        // The dependency that could not be fetched stays in the results, marked IsPrivate.
        Assert.True((bool)result["Dependencies"]!.Single(dependency => (string)dependency["Name"] == "com.corp:secret")["IsPrivate"]!);
    }

    [Fact]
    public async Task NestedDependencyBehindAnUnreachableRepositoryMarksTheNativeResultAsAnError()
    {
        // The mirror holds com.corp:lib, and sends what it lacks (lib's dependencies) on to a closed port.
        var folder = Directory.CreateTempSubdirectory().FullName;
        using var mirror = Serve(context =>
        {
            // Only lib's pom is served, filled with the template and no extras, so lib depends on
            // commons-text. Every other path is redirected to the closed port.
            if (context.Request.RawUrl == "/com/corp/lib/1/lib-1.pom")
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(string.Format(CommonsTextPom, "", "")));
            else
                context.Response.Redirect("http://127.0.0.1:9/");
        });
        WriteMirrorSettings(folder, mirror.Prefixes.Single());
        File.WriteAllText(Path.Combine(folder, "pom.xml"), """
            <project><modelVersion>4.0.0</modelVersion><groupId>x</groupId><artifactId>y</artifactId><version>1</version>
              <repositories><repository><id>corp</id><url>http://127.0.0.1:9/maven</url></repository></repositories>
              <dependencies><dependency><groupId>com.corp</groupId><artifactId>lib</artifactId><version>1</version></dependency></dependencies>
            </project>
            """);

        var result = await ScanResult(folder, "pom.xml");

        // Resolution still yields lib and its child, but the failed nested fetch sets
        // ErrorOccurredDuringParsing.
        Assert.Equal(DependencyResolverStatus.ErrorOccurredDuringParsing, (DependencyResolverStatus)(int)result["DependencyResolverStatus"]!);
        Assert.Equal(["org.apache.commons:commons-text"], Tree(result)["com.corp:lib@1"]);
    }

    [Fact]
    public async Task SbomFirstLeavesAMalformedPomOutOfTheModuleHierarchyAndResolvesTheOthers()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        WriteMirrorSettings(folder);
        File.WriteAllText(Path.Combine(folder, "pom.xml"), string.Format(CommonsTextPom, "", ""));
        Directory.CreateDirectory(Path.Combine(folder, "bad"));
        // A pom with broken XML in a subfolder.
        File.WriteAllText(Path.Combine(folder, "bad", "pom.xml"), "<project><broken");

        var tree = await ScanTree(folder, "pom.xml", "--sbom-first");

        // The root pom is still resolved with --sbom-first.
        Assert.Equal(["org.apache.commons:commons-lang3"], tree["org.apache.commons:commons-text@1.10.0"]);
    }

    [Fact]
    public async Task FailedMvnKeepsItsMessageWhenTheNativeToolGivesTheTree()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        WriteMirrorSettings(folder);
        // Imports a BOM that no repository holds, which makes mvn fail.
        File.WriteAllText(Path.Combine(folder, "pom.xml"), string.Format(CommonsTextPom,
            "<dependencyManagement><dependencies><dependency><groupId>com.corp</groupId><artifactId>bom</artifactId><version>1</version>" +
            "<type>pom</type><scope>import</scope></dependency></dependencies></dependencyManagement>", ""));

        var result = await ScanResult(folder, "pom.xml");

        // The failure message stays in the result even though the tree is still produced.
        Assert.Equal("Maven package manager failed - Failed to install dependencies", (string)result["Message"]);
        Assert.Equal(["org.apache.commons:commons-lang3"], Tree(result)["org.apache.commons:commons-text@1.10.0"]);
    }

    [Fact]
    public async Task IgnoreTestAndProvidedDependenciesDropMavensTestAndProvidedScopes()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        WriteMirrorSettings(folder);
        File.WriteAllText(Path.Combine(folder, "pom.xml"), string.Format(CommonsTextPom, "",
            "<dependency><groupId>junit</groupId><artifactId>junit</artifactId><version>4.13.2</version><scope>test</scope></dependency>" +
            "<dependency><groupId>javax.inject</groupId><artifactId>javax.inject</artifactId><version>1</version><scope>provided</scope></dependency>"));

        var kept = await ScanTree(folder, "pom.xml");
        var dropped = await ScanTree(folder, "pom.xml", "--ignore-test-dependencies", "--ignore-provided-dependencies");

        // Assert.Subset here checks that both scoped dependencies are among the kept keys.
        Assert.Subset(kept.Keys.ToHashSet(), new HashSet<string> { "junit:junit@4.13.2", "javax.inject:javax.inject@1" });
        // With both flags, only commons-text and its dependency remain; versions are cut off
        // before comparing.
        Assert.Equal(["org.apache.commons:commons-lang3", "org.apache.commons:commons-text"], dropped.Keys.Select(key => key.Split('@')[0]).Order());
    }

    [Fact]
    public async Task ProxiesJoinTheProjectsOwnSettingsWhichAreRestoredAfterwards()
    {
        var folder = CopySample("maven");
        // The exact text is compared after the scan, so anything the scan changes in this file
        // must be undone byte for byte.
        var settings = """
            <?xml version="1.0" encoding="UTF-8"?>
            <settings xmlns="http://maven.apache.org/SETTINGS/1.2.0">
              <servers><server><id>a</id><username>u</username></server><server><id>b</id><username>v</username></server></servers>
              <mirrors><mirror><id>debian</id><name>Debian</name><mirrorOf>*</mirrorOf><url>file:///usr/share/maven-repo</url></mirror></mirrors>
            </settings>
            """;
        File.WriteAllText(Path.Combine(folder, "settings.xml"), settings);

        // The proxy points at a closed port, and the tree still resolves.
        var tree = await ScanTree(folder, "app/pom.xml", "--proxies", "http:127.0.0.1:9");

        Assert.Equal(["org.apache.commons:commons-text"], tree["com.example:core@1.0-SNAPSHOT"]);
        Assert.Equal(settings, File.ReadAllText(Path.Combine(folder, "settings.xml")));
    }

    [Fact]
    public async Task ScanFolderWithASpaceGivesMvnItsSettingsAsOneArgument()
    {
        // The scan folder's path contains a space.
        var folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "with space");
        // Moves the copied sample to that path.
        Directory.Move(CopySample("maven"), folder);
        WriteMirrorSettings(folder);

        var tree = await ScanTree(folder, "app/pom.xml");

        Assert.Equal(["org.apache.commons:commons-text"], tree["com.example:core@1.0-SNAPSHOT"]);
    }

    [Fact]
    public async Task ModuleSettingsAreInstalledForTheScanAndTheUsersOwnRestored()
    {
        var folder = CopySample("maven");
        // With the sample's own settings.xml removed, the only mirror settings are in the core
        // module.
        File.Delete(Path.Combine(folder, "settings.xml"));
        WriteMirrorSettings(Path.Combine(folder, "core"));
        // A user settings file in the temporary home, which the scan must leave as it found it.
        var userSettings = Path.Combine(Directory.CreateDirectory(Path.Combine(_home, ".m2")).FullName, "settings.xml");
        File.WriteAllText(userSettings, "<settings/>");

        var tree = await ScanTree(folder, "app/pom.xml");

        Assert.Equal(["org.apache.commons:commons-text"], tree["com.example:core@1.0-SNAPSHOT"]);
        Assert.Equal("<settings/>", File.ReadAllText(userSettings));
    }
}
