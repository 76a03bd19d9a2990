/*
 * Runs Maven to write a dependency tree file for one module, parses that file into rows and hands
 * them to a dependency resolution service, which also gets a resolver status. When the scan has
 * proxies, they are written into a Maven settings file for the run, either as a new file or added
 * to the user's existing one. Disposables restore or delete that settings file and delete the tree
 * file when the call ends, whether it succeeds or fails. If SBOM-first is on and the tree holds
 * meta versions, Maven is rerun from the root POM with test-compile, and the metadata resolver is
 * the fallback. A failed command is turned into a typed exception, and in cloud mode warnings
 * about missing artifacts are recorded in a static map that all instances share and that parsing
 * reads.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Serialization;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Maven.CommandExecutor;
using Peldera.SourceResolver.Maven.CommandGenerator;
using Peldera.SourceResolver.Maven.FileSystemProvider;
using Peldera.SourceResolver.Maven.MetaVersionResolver;
using Peldera.SourceResolver.Maven.Models;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Peldera.Infra;
using Proxy = Peldera.SourceResolver.Maven.Models.Proxy;
using HttpProxy = Peldera.SourceResolver.Infrastructure.HttpRequests.Proxy;

namespace Peldera.SourceResolver.Maven;

internal sealed class MavenService : IMavenService
{
    /// <summary>
    /// Shared by every instance and call, keyed "groupId:artifactId", with a version or an empty
    /// string as the value. TryAdd keeps the first value recorded for a key, and
    /// MavenTextTreeRow.Parse receives the whole map.
    /// </summary>
    private static readonly Dictionary<string, string> PotentialPrivatePackages = [];

    private readonly IMavenFileSystemProvider _mavenFileSystemProvider;
    private readonly IMavenCommandGenerator _mavenCommandGenerator;
    private readonly IMavenCommandExecutor _mavenCommandExecutor;
    private readonly Regex _nonExistingDependency;
    private readonly Regex _failedDependencies;
    private readonly IMavenMetaVersionResolver _mavenMetaVersionResolver;
    private readonly ISourceResolverConfiguration _configuration;
    private readonly CancellationTokenContext _cancellationToken;
    private readonly IScanArguments _scanArguments;
    /// <summary>
    /// Group 1 is the repository name and group 2 is the text in parentheses. For "from/to central
    /// (X):" the name is "central " with its trailing space, because the name capture stops only at
    /// "(".
    /// </summary>
    private const string PrivateArtifactoryErrorRegex = @"Could not transfer artifact [^\(]*from/to ([^\(]*) \((.*?)\):";
    /// <summary>
    /// Matched with Regex.IsMatch, so it works as a plain substring search: the text has no regex
    /// metacharacters.
    /// </summary>
    private const string BadPomFiles = @"Non-parseable POM ";
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public MavenService(ICancellationTokenProvider cancellationTokenProvider,
        IMavenFileSystemProvider mavenFileSystemProvider,
        IScanArgumentsProvider scanArgumentsProvider,
        IMavenCommandGenerator mavenCommandGenerator,
        IMavenCommandExecutor mavenCommandExecutor,
        IMavenMetaVersionResolver mavenMetaVersionResolver,
        ISourceResolverConfiguration configuration,
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        // Needs at least one extra ":segment" between artifact and version. For "[WARNING] The POM
        // for org.example:lib:jar:1.2 is missing, no dependency information available" it captures
        // org.example, lib and 1.2, and ":jar" goes to the unnamed group.
        _failedDependencies = new Regex(@"\[WARNING\].*\s(?<GroupId>[^(\s:]+):(?<ArtifactId>[^(\s:]+)(:[^(\s:]+)+:(?<Version>[^(\s:]+) is missing, no dependency information available");
        // Captures only group and artifact. The greedy repeated group takes every remaining
        // ":segment", so no version is read.
        _nonExistingDependency = new Regex(@"\[WARNING\].*\s(?<GroupId>[^(\s:]+):(?<ArtifactId>[^(\s:]+)(:[^(\s:]+)+ refers to a non-existing file");
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _mavenFileSystemProvider = mavenFileSystemProvider;
        _mavenCommandGenerator = mavenCommandGenerator;
        _mavenCommandExecutor = mavenCommandExecutor;
        _mavenMetaVersionResolver = mavenMetaVersionResolver;
        _configuration = configuration;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task<bool> TryResolveDependencies(IDependencyResolutionService dependencyResolutionService,
        MavenResolveOptions options,
        string baseDirectory,
        string workingDirectory,
        string relativeFilePath,
        string pathSettingsFile)
    {
        // Without Maven nothing else runs: the status is set and false is returned instead of an
        // exception being thrown.
        if (!await _mavenCommandExecutor.IsMavenInstalled())
        {
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.DependencyResolverMissing);
            return false;
        }

        var originalSettingsFileContent = string.Empty;
        // Also read by the restore closure below, so the settings file is only touched when
        // proxies were applied.
        var hasProxies = _scanArguments.Proxies.Any();

        if (hasProxies)
        {
            // Check if file exists and create if it doesn't
            pathSettingsFile = !options.ConfigFileFullPath.IsNullOrEmpty()
                ? options.ConfigFileFullPath
                : _fileSystem.Path.Combine(workingDirectory, Constants.ConfigurationFileName);

            // The prior content is kept for restoring later. An empty string means there was no
            // file, and an existing empty file is treated the same way, so on restore the file is
            // deleted.
            originalSettingsFileContent = _fileSystem.File.Exists(pathSettingsFile)
                ? await _fileSystem.ReadFileAsync(pathSettingsFile, _logger, _cancellationToken.ScanCombinedCancellationToken)
                : string.Empty;
            var proxies = GetProxies(_scanArguments.Proxies);
            HandleProxies(pathSettingsFile, originalSettingsFileContent, proxies);
        }

        // additionalArguments stays null when no Maven entry exists.
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.Maven, out var additionalArguments);

        var outputFilePath = _mavenFileSystemProvider.GetOutputFile(workingDirectory);
        // Disposed in reverse order of declaration: the settings file is restored first, then the
        // tree file is deleted. Both also run when an exception is rethrown.
        using var outputFileCleanup = new Disposable(() =>
        {
            if (_fileSystem.File.Exists(outputFilePath))
            {
                _fileSystem.DeleteFile(outputFilePath, _logger);
            }
        }, _logger);
        using var settingsFileRestore = new Disposable(() =>
        {
            if (hasProxies)
            {
                RestoreSettingsXmlFile(pathSettingsFile, originalSettingsFileContent);
            }
        }, _logger);

        try
        {
            // Deleting the cached tree forces the regeneration branch below.
            if (_scanArguments.OverrideMavenCache && _fileSystem.File.Exists(outputFilePath))
            {
                _logger.Info($"Override Maven cache enabled, deleting existing Maven dependency tree for {relativeFilePath}");
                _fileSystem.DeleteFile(outputFilePath, _logger);
            }

            if (!_fileSystem.File.Exists(outputFilePath))
            {
                await GenerateDependenciesTreeFile(workingDirectory, pathSettingsFile, additionalArguments);
            }
            else
            {
                _logger.Info($"Maven dependency tree already exists, skip mvn command for {relativeFilePath}");
            }

            var (dependencyTree, parsedRows) = await ParseDependenciesTreeRows(outputFilePath);
            // If the rerun result is kept, it replaces both the text and the rows, and the Gav
            // parse below then reads the new text.
            if (_scanArguments.EnableSbomFirst && _mavenMetaVersionResolver.ContainsMetaVersions(parsedRows))
            {
                (dependencyTree, parsedRows) = await ResolveLatestAndReleaseVersions(baseDirectory, workingDirectory,
                    pathSettingsFile, additionalArguments, outputFilePath, options.Module?.RootPom, options.Module?.PomPath, parsedRows, dependencyTree);
            }

            if (options.Module is not null)
            {
                // Keeps the previous Gav when no project coordinates can be parsed from the tree
                // text.
                options.Module.Gav = MavenTextTreeRow.ParseProjectGav(dependencyTree) ?? options.Module.Gav;
            }

            TextTreeDependencyResolver<MavenTextTreeRow>.ResolveTreeDependencies(parsedRows, dependencyResolutionService);

            // A single row flagged as potentially private is enough to mark the whole resolution
            // as FullyResolvedWithPrivate.
            dependencyResolutionService.SetDependencyResolverStatus(parsedRows.Any(row => row.PotentialPrivate)
                ? DependencyResolverStatus.FullyResolvedWithPrivate
                : DependencyResolverStatus.FullyResolved);
        }
        catch (PackageManagerException packageManagerException)
        {
            // Placed before the general catch, so package manager failures keep their own status.
            // Both handlers rethrow after recording the status and message.
            packageManagerException.Log(_logger);
            dependencyResolutionService.SetDependencyResolverStatus(packageManagerException.Status);
            dependencyResolutionService.SetMessage($"Maven package manager failed - {packageManagerException.Message}");
            throw;
        }
        catch (Exception exception)
        {
            _logger.Warning("MavenDependencyResolver failed.", exception);
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PackageManagerFailed);
            dependencyResolutionService.SetMessage($"MavenDependencyResolver failed - {exception.Message}");
            throw;
        }

        return true;
    }

    /// <summary>
    /// Reruns Maven from the root POM's directory and passes the module as a relative path. For
    /// baseDirectory "/r", rootPom "pom.xml" and workingDirectory "/r/svc", it runs in "/r" with
    /// modulePath "svc". The rerun result is returned only when it no longer has meta versions.
    /// Otherwise, or on any exception, the initial rows go to the metadata resolver and the initial
    /// tree is returned.
    /// </summary>
    private async Task<(string dependencyTree, IReadOnlyCollection<MavenTextTreeRow> parsedRows)> ResolveLatestAndReleaseVersions(
        string baseDirectory,
        string workingDirectory,
        string pathSettingsFile,
        string additionalArguments,
        string outputFilePath,
        string rootPom,
        string pomPath,
        IReadOnlyCollection<MavenTextTreeRow> initialParsedRows,
        string initialDependencyTree)
    {
        try
        {
            // A null rootPom makes Path.Combine throw ArgumentNullException, which the catch below
            // turns into the metadata fallback.
            var rootPomFullPath = _fileSystem.Path.Combine(baseDirectory, rootPom);
            // GetDirectoryName returns null for a root path, so the empty string is used as the
            // directory instead.
            var pomDirectory = _fileSystem.Path.GetDirectoryName(rootPomFullPath) ?? "";
            var modulePath = _fileSystem.Path.GetRelativePath(pomDirectory, workingDirectory);
            // Overwrites the same output file as the first run, which the outputFileCleanup
            // disposable still deletes.
            await GenerateDependenciesTreeFile(pomDirectory, pathSettingsFile, additionalArguments, true, modulePath);
            var (dependencyTree, parsedRows) = await ParseDependenciesTreeRows(outputFilePath);

            if (!_mavenMetaVersionResolver.ContainsMetaVersions(parsedRows))
            {
                return (dependencyTree, parsedRows);
            }
        }
        catch (Exception)
        {
            _logger.Info($"Failed to resolve latest and release versions for Maven dependencies on {pomPath} using mvn test-compile. Falling back to maven-metadata.xml");
        }

        await _mavenMetaVersionResolver.ResolveMetaVersions(initialParsedRows, _cancellationToken.ScanCombinedCancellationToken);

        return (initialDependencyTree, initialParsedRows);
    }

    private async Task<(string dependencyTree, IReadOnlyCollection<MavenTextTreeRow> parsedRows)> ParseDependenciesTreeRows(string outputFilePath)
    {
        var dependencyTree = await _fileSystem.File.ReadAllTextAsync(outputFilePath, _cancellationToken.ScanCombinedCancellationToken);
        // Reads the shared private-package map, so warnings collected by earlier runs can affect
        // these rows.
        var parsedRows = MavenTextTreeRow.Parse(PotentialPrivatePackages, dependencyTree);

        return (dependencyTree, parsedRows);
    }

    private async Task GenerateDependenciesTreeFile(string workingDirectory,
        string pathSettingsFile,
        string additionalArguments,
        bool useTestCompile = false,
        string? modulePath = null)
    {
        var command = _mavenCommandGenerator.BuildArgs(pathSettingsFile, additionalArguments, useTestCompile, modulePath);
        var result = await InvokeCliForDependencyResolution(workingDirectory, command);
        // Potential private packages are only collected in cloud mode. Elsewhere the command
        // output is used only for the exit check.
        if (_configuration.IsCloud)
        {
            SetPotentialPrivate(result.Output);
        }
    }

    /// <summary>
    /// Lazy iterator: each enumeration creates new GUID ids. The protocol is the lower-cased
    /// ProxyType name.
    /// </summary>
    private static IEnumerable<Proxy> GetProxies(IDictionary<ProxyType, HttpProxy> scanArgumentsProxies)
    {
        foreach (var (type, proxy) in scanArgumentsProxies)
        {
            yield return new Proxy
            {
                Id = Guid.NewGuid().ToString(),
                Active = "true",
                Protocol = type.ToString().ToLowerInvariant(),
                Host = proxy.Host,
                Port = proxy.Port,
                Username = proxy.User,
                Password = proxy.Password
            };
        }
    }

    private void HandleProxies(string pathSettingsFile, string originalSettingsFileContent, IEnumerable<Proxy> xmlProxies)
    {
        // Blank or whitespace-only content is replaced by a freshly serialized settings document
        // instead of being parsed.
        if (string.IsNullOrWhiteSpace(originalSettingsFileContent))
        {
            WriteSettingsXmlFile(pathSettingsFile, CreateSettingsXml(xmlProxies));
            return;
        }

        File.WriteAllText(pathSettingsFile, AppendProxyToSettingsXml(originalSettingsFileContent, xmlProxies));
    }

    /// <summary>
    /// The user's settings as they are, whatever their namespace, with the proxies added; unchanged when they cannot be parsed.
    /// </summary>
    private string AppendProxyToSettingsXml(string originalSettingsFileContent, IEnumerable<Proxy> proxies)
    {
        try
        {
            // The proxies element is looked up and created in the root's own namespace, so the
            // added elements match the user's file whatever namespace it declares.
            var document = XDocument.Parse(originalSettingsFileContent, LoadOptions.PreserveWhitespace);
            var ns = document.Root!.Name.Namespace;
            var proxiesElement = document.Root.Element(ns + "proxies");
            if (proxiesElement is null)
            {
                proxiesElement = new XElement(ns + "proxies");
                document.Root.Add(proxiesElement);
            }

            foreach (var proxy in proxies)
            {
                // Fields whose value is null are left out instead of being written as empty
                // elements.
                proxiesElement.Add(new XElement(ns + "proxy", new[]
                    {
                        ("id", proxy.Id), ("active", proxy.Active), ("protocol", proxy.Protocol), ("host", proxy.Host),
                        ("port", proxy.Port), ("username", proxy.Username), ("password", proxy.Password)
                    }.Where(field => field.Item2 is not null).Select(field => new XElement(ns + field.Item1, field.Item2))));
            }

            // XDocument.ToString omits the XML declaration, so an existing declaration is written
            // back in front of the document.
            return document.Declaration is null ? document.ToString() : $"{document.Declaration}{Environment.NewLine}{document}";
        }
        catch (Exception exception)
        {
            _logger.Warning("Failed to parse settings.xml, so it is passed to Maven as it is, without the proxies.", exception);
            // The file is then rewritten with its original content, so Maven runs without the scan
            // proxies.
            return originalSettingsFileContent;
        }
    }

    private static Settings CreateSettingsXml(IEnumerable<Proxy> proxies)
    {
        var mavenSettingsXml = new Settings
        {
            Proxies = new Proxies { Proxy = [] }
        };
        foreach (var proxy in proxies)
        {
            mavenSettingsXml.Proxies.Proxy.Add(proxy);
        }

        return mavenSettingsXml;
    }

    private static void WriteSettingsXmlFile(string pathSettingsFile, Settings mavenSettingsXml)
    {
        // StreamWriter(path) truncates an existing file, so the serialized Settings replace its
        // contents.
        var xmlSerializer = new XmlSerializer(typeof(Settings));
        using var streamWriter = new StreamWriter(pathSettingsFile);
        xmlSerializer.Serialize(streamWriter, mavenSettingsXml);
        streamWriter.Close();
    }

    private void RestoreSettingsXmlFile(string pathSettingsFile, string originalSettingsFileContent)
    {
        // An empty original means the settings file was created for this run, so it is deleted
        // instead of restored.
        if (string.IsNullOrEmpty(originalSettingsFileContent))
        {
            _fileSystem.DeleteFile(pathSettingsFile, _logger);
            return;
        }

        _fileSystem.WriteFile(pathSettingsFile, originalSettingsFileContent);
    }

    private async Task<CommandResult> InvokeCliForDependencyResolution(string workingDirectory, string command)
    {
        // A zero exit code is the only success case. Any other code leads to an exception built
        // from stdout and stderr.
        var result = await _mavenCommandExecutor.InvokeCliService(workingDirectory, command, null);

        if (result.ExitCode == 0)
        {
            return result;
        }

        _logger.Debug($"Maven dependency resolution step has failed with exit code {result.ExitCode}");
        throw ParseDependencyTreeCommandError(command, result.Output, result.Error);
    }

    private void SetPotentialPrivate(string commandOutput)
    {
        foreach (Match match in _failedDependencies.Matches(commandOutput))
        {
            PotentialPrivatePackages.TryAdd(match.Groups["GroupId"].Value + ":" + match.Groups["ArtifactId"].Value, match.Groups["Version"].Value);
        }

        foreach (Match match in _nonExistingDependency.Matches(commandOutput))
        {
            PotentialPrivatePackages.TryAdd(match.Groups["GroupId"].Value + ":" + match.Groups["ArtifactId"].Value, string.Empty);
        }
    }

    private static Exception ParseDependencyTreeCommandError(string command, string processOutput, string processError)
    {
        // Checked first, so output that has both a non-parseable POM and transfer errors is
        // reported as an invalid file.
        if (Regex.IsMatch(processOutput, BadPomFiles))
        {
            return new InvalidFileException("Invalid POM file", ResolvingModuleType.MavenDependencyTree, command, processError, processOutput);
        }

        // Only the first transfer error is used, since Regex.Match returns a single match.
        var result = Regex.Match(processOutput, PrivateArtifactoryErrorRegex);
        if (!result.Success)
        {
            return new InstallDependenciesFailureException("Failed to install dependencies", ResolvingModuleType.MavenDependencyTree, command, processError, processOutput);
        }

        var unresolvedRepositories = ExtractUnresolvedRepositories(result);

        // The message lists each unresolved repository on its own line after the heading.
        return new PrivateArtifactoryInaccessibleException($"Failed to install dependencies {Environment.NewLine} {string.Join(Environment.NewLine, unresolvedRepositories)}", ResolvingModuleType.MavenDependencyTree, command, processError, processOutput);
    }

    private static IEnumerable<string> ExtractUnresolvedRepositories(Match result)
    {
        // Skipping group 0 leaves the name group and the URL group, and these are zipped pairwise.
        // One match gives one capture per group, so "central " and "X" produce "Repository
        // 'central ' not found at X".
        var captures = result.Groups.Cast<Group>().Skip(1).Select(x => x.Captures);

        var urls = captures.ElementAt(0).Zip(captures.ElementAt(1), (x, y) => new { Name = x, Url = y });
        return urls.Select(x => $"Repository '{x.Name}' not found at {x.Url}");
    }
}
