/*
 * Builds a dependency graph from a Yarn lock file and its manifests, then registers it with a
 * dependency resolution service. The lock strategy parses the lock file into entries keyed by
 * their comma-joined specs. The root manifest and every workspace manifest supply the direct prod
 * and dev specs. Lock entries are flagged by walking their dependency lists, prod before dev, and
 * then every lock entry becomes a resolved node with its child nodes. The same dictionary of lock
 * entries is changed in place and returned.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Yarn.Services;

namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public sealed class YarnDependenciesProvider : IYarnDependenciesProvider
{
    private static readonly Regex PackageKeyRegex = new("(?<package>@?.*?)@(?<repo>.*#)?(?<version>.*)", RegexOptions.Compiled);

    private readonly IJsonFileParser _jsonParser;

    private readonly IFileSystem _fileSystem;

    private readonly IYarnLockStrategy _yarnLockStrategy;

    private readonly IExtendedLogger _logger;

    /// <summary>
    /// Scan cancellation context taken once at construction; its combined token bounds the manifest
    /// read.
    /// </summary>
    private readonly CancellationTokenContext _cancellationToken;

    public YarnDependenciesProvider(IJsonFileParser jsonParser, IFileSystem fileSystem, IYarnLockStrategy yarnLockStrategy, IExtendedLogger logger, ICancellationTokenProvider cancellationTokenProvider)
    {
        _jsonParser = jsonParser;
        _fileSystem = fileSystem;
        _yarnLockStrategy = yarnLockStrategy;
        _logger = logger;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    /// <summary>
    /// The prod, dev and direct flags must be set before CreateDependencies runs, because it copies
    /// them into the resolved nodes.
    /// </summary>
    public async Task<Dictionary<string, YarnPackageLockDependency>> ParseYarnLockFile(
        IDependencyResolutionService dependencyResolutionService,
        string dirPath,
        IReadOnlySet<WorkspaceFile> workspaceFiles)
    {
        var lockDependencies = await GetDependenciesById(dirPath, workspaceFiles);
        CreateDependencies(dependencyResolutionService, lockDependencies);

        return lockDependencies;
    }

    private async Task<Dictionary<string, YarnPackageLockDependency>> GetDependenciesById(string dirPath, IReadOnlySet<WorkspaceFile> workspacesFiles)
    {
        Ensure.NotNullOrWhitespace(nameof(dirPath), dirPath);

        // The lock file and the root manifest are both looked up directly in dirPath.
        var lockFilePath = _fileSystem.Path.Combine(dirPath, Constants.LockFileName);
        var dependencies = await _yarnLockStrategy.ParseFile(lockFilePath);

        var packageJsonString = await _fileSystem.ReadFileAsync(_fileSystem.Path.Combine(dirPath, Constants.ManifestFileName), _logger, _cancellationToken.ScanCombinedCancellationToken);
        var packageJson = _jsonParser.ParseString<PackageJsonDto>(packageJsonString);
        // Direct specs come from the root manifest and every workspace manifest, as "name@range"
        // strings in the same form the lock keys use.
        var (prodKeys, devKeys) = GetPackageKeys(packageJson, workspacesFiles);

        // Prod marking must run first: the dev walk skips any entry already flagged prod, so a
        // package reachable from both sides ends up prod only.
        MarkProdPackages(prodKeys, dependencies);
        MarkDevPackages(devKeys, dependencies);
        return dependencies;
    }

    /// <summary>
    /// The sets drop duplicates, so a spec declared in several workspaces is walked once per pass.
    /// A spec listed in both dependencies and devDependencies lands in both sets.
    /// </summary>
    private (IReadOnlyCollection<string> prodKeys, IReadOnlyCollection<string> devKeys) GetPackageKeys(PackageJsonDto originalPackageJson, IReadOnlySet<WorkspaceFile> workspacesFiles)
    {
        var prodKeys = new HashSet<string>();
        var devKeys = new HashSet<string>();

        prodKeys.UnionWith(ConvertToPackageKeys(originalPackageJson.Dependencies));
        devKeys.UnionWith(ConvertToPackageKeys(originalPackageJson.DevDependencies));

        foreach (var workspaceFile in workspacesFiles)
        {
            var packageJsonString = workspaceFile.OriginalContent;
            var packageJson = _jsonParser.ParseString<PackageJsonDto>(packageJsonString);

            prodKeys.UnionWith(ConvertToPackageKeys(packageJson.Dependencies));
            devKeys.UnionWith(ConvertToPackageKeys(packageJson.DevDependencies));
        }

        return (prodKeys, devKeys);
    }

    private static IEnumerable<string> ConvertToPackageKeys(Dictionary<string, string>? dependencies) => dependencies.EmptyIfNull().Select(GeneratePackageKey).ToList();

    private void MarkProdPackages(IEnumerable<string> prodKeys, IReadOnlyDictionary<string, YarnPackageLockDependency> dependencies, bool isDirect = true)
    {
        foreach (var packageKey in prodKeys)
        {
            // Finds the first lock entry whose comma-joined key lists this exact spec. A range
            // written differently from every lock key is not found and is only logged.
            var (lockKey, packageInfo) = dependencies.FirstOrDefault(k => k.Key.Split(", ").Contains(packageKey));

            if (string.IsNullOrWhiteSpace(lockKey))
            {
                _logger.Warning("Could not find package in lock file: " + packageKey);
                continue;
            }

            // Entries already prod are skipped during the transitive walk, which ends recursion on
            // dependency cycles and keeps a direct entry from being turned indirect. Direct specs
            // are always re-marked, so an entry first reached transitively becomes direct when its
            // own spec comes up.
            if (packageInfo.IsProd && !isDirect)
            {
                _logger.Debug("Package already marked as prod: " + packageKey);
                continue;
            }

            dependencies[lockKey].IsDirect = isDirect;
            dependencies[lockKey].IsProd = true;
            // Descends into the entry's dependency specs, marking them as not direct.
            MarkProdPackages(packageInfo.AllDependencies, dependencies, false);
        }
    }

    private static void MarkDevPackages(IEnumerable<string> devKeys, IReadOnlyDictionary<string, YarnPackageLockDependency> dependencies, bool isDirect = true)
    {
        foreach (var packageKey in devKeys)
        {
            var (lockKey, packageInfo) = dependencies.FirstOrDefault(k => k.Key.Split(", ").Contains(packageKey));
            // Skips specs missing from the lock, entries already prod (prod wins over dev), and
            // entries already dev during a transitive visit, which ends cycles as in the prod
            // walk.
            if (string.IsNullOrWhiteSpace(lockKey) || packageInfo.IsProd || (packageInfo.IsDevelopment && !isDirect))
            {
                continue;
            }

            dependencies[lockKey].IsDirect = isDirect;
            dependencies[lockKey].IsDevelopment = true;
            MarkDevPackages(packageInfo.AllDependencies, dependencies, false);
        }
    }

    /// <summary>
    /// A manifest entry "lodash": "^4.17.0" becomes "lodash@^4.17.0", which matches a lock key
    /// "lodash@^4.17.0, lodash@^4.17.21" once that key is split on ", ".
    /// </summary>
    private static string GeneratePackageKey(KeyValuePair<string, string> package) => $"{package.Key}@{package.Value}";

    private void CreateDependencies(IDependencyResolutionService dependencyResolutionService, Dictionary<string, YarnPackageLockDependency> lockDependencies)
    {
        foreach (var (packageKey, packageValue) in lockDependencies)
        {
            AddDependency(lockDependencies, dependencyResolutionService, packageValue, packageKey);
        }
    }

    private void AddDependency(Dictionary<string, YarnPackageLockDependency> lockDependencies, IDependencyResolutionService dependencyResolutionService, YarnPackageLockDependency yarnDependencyValue, string yarnDependencyKey)
    {
        // The name comes from the first spec of the lock key; an entry whose first spec has no '@'
        // is not registered.
        if (!TryGetNameFromKey(yarnDependencyKey, out string? dependencyName))
        {
            return;
        }

        string resolvedUrl = string.Empty;
        if (yarnDependencyValue.Resolved != null)
        {
            // Keeps only the text before '#', so "pkg-1.0.0.tgz#sha1" gives "pkg-1.0.0.tgz". With
            // no resolved value the URL stays empty.
            resolvedUrl = yarnDependencyValue.Resolved.Split('#').First();
        }

        var resolvedDependency = new ResolvedDependencyV2(
            yarnDependencyValue.NodeId,
            dependencyName!,
            yarnDependencyValue.Version,
            yarnDependencyValue.IsDirect,
            yarnDependencyValue.IsDevelopment,
            ResolvingModuleType.TypeScript,
            isSecondLevelTransitive: false,
            isThirdLevelTransitive: false,
            new ResolvedDependencyAdditionalData { ResolvedUrl = resolvedUrl },
            childDependenciesIds: null,
            sourcesExclusionPaths: null
        );

        // Children are built before the parent is registered because AddChildDependencies also
        // appends their ids to parent.Children. A null result means a child name could not be
        // read, and then no child links are added.
        IEnumerable<ResolvedDependencyV2>? children = AddChildDependencies(resolvedDependency, yarnDependencyValue.AllDependencies, lockDependencies);

        dependencyResolutionService.AddDependency(resolvedDependency);

        foreach (var childDependency in children.EmptyIfNull())
            dependencyResolutionService.AddChildDependency(resolvedDependency, childDependency);
    }

    /// <summary>
    /// Turns each child spec into a node that carries the ids of its own dependencies. Specs not
    /// found in the lock are skipped, but a found spec with an empty name abandons the whole list
    /// with null.
    /// </summary>
    private IEnumerable<ResolvedDependencyV2>? AddChildDependencies(ResolvedDependencyV2 parent, IEnumerable<string>? childKeys, Dictionary<string, YarnPackageLockDependency> lockDependencies)
    {
        List<ResolvedDependencyV2> children = [];

        foreach (var childKey in childKeys.EmptyIfNull())
        {
            (string lockKey, string name) = SearchLockDependencies(lockDependencies, childKey);

            if (string.IsNullOrEmpty(lockKey))
                continue;

            if (string.IsNullOrEmpty(name))
                return null;

            var dependency = lockDependencies[lockKey];
            string resolvedUrl = string.Empty;
            if (dependency.Resolved != null)
            {
                resolvedUrl = dependency.Resolved.Split('#').First();
            }

            // This Select is deferred: the lookups and the warning for unknown specs run only when
            // the child's dependency ids are enumerated, and they run again on each enumeration.
            var allDependencies = dependency.AllDependencies?
                .Select(dep =>
                {
                    (string lockKey, string name) = SearchLockDependencies(lockDependencies, dep);

                    if (!string.IsNullOrEmpty(lockKey))
                    {
                        string version = lockDependencies[lockKey].Version;
                        return new ResolvedDependencyId(name, version);
                    }

                    _logger.Warning($"Not found yarn dependency named {dep}");
                    return null;
                })
                .Where(d => d != null);
            var childDependency = new ResolvedDependencyV2(
                dependency.NodeId,
                name,
                dependency.Version,
                dependency.IsDirect,
                dependency.IsDevelopment,
                ResolvingModuleType.TypeScript,
                isSecondLevelTransitive: false,
                isThirdLevelTransitive: false,
                new ResolvedDependencyAdditionalData { ResolvedUrl = resolvedUrl },
                allDependencies,
                sourcesExclusionPaths: null
            );

            children.Add(childDependency);

            parent.Children.Add(new ResolvedDependencyId(name, dependency.Version));
        }

        return children;
    }

    /// <summary>
    /// First looks for the lock key that lists the exact spec. If none does, it falls back to the
    /// first key starting with "name@", whatever its version, so for "left-pad@^1.1.0" missing from
    /// the lock a key "left-pad@^1.3.0" would be taken. The lock key is null when both searches
    /// miss, and the name is empty when the spec does not parse.
    /// </summary>
    internal static (string lockKey, string name) SearchLockDependencies(Dictionary<string, YarnPackageLockDependency> lockDependencies, string dep)
    {
        var searchResult = lockDependencies.Keys.FirstOrDefault(k => k.Split(", ").Contains(dep));
        if (TryGetNameFromKey(dep, out var name) && string.IsNullOrEmpty(searchResult))
        {
            searchResult = lockDependencies.Keys.FirstOrDefault(a => a.StartsWith(name + "@"));
        }

        return (searchResult!, name!);
    }

    private static bool TryGetNameFromKey(string yarnDependencyKey, out string? name)
    {
        // Only the first of the comma-separated specs is parsed.
        var firstPackageKey = yarnDependencyKey.Split(", ").First();
        var match = PackageKeyRegex.Match(firstPackageKey);
        name = match.Groups["package"].Value;
        return match.Success;
    }
}
