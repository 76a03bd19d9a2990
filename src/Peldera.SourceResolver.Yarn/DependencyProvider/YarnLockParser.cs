/*
 * Reads a Yarn v1 lock file line by line into a dictionary of entries keyed by their spec list.
 * ValidateFile checks the header. ParseFile skips the two header lines and groups each unindented
 * line with the indented lines after it into one block. ParsePackageString reads each block's
 * version, resolved, integrity and two dependency lists, and dependency rows are rewritten into
 * "name@range" specs, the same form as the keys.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public sealed class YarnLockParser : IYarnLockParser
{
    private const string PackageVersionChildPattern = @"^    ""?(?<package>[^""]*)""? ""?(?<version>[^""]*)""?$";
    private const string PackageVersionChildReplacePattern = @"${package}@${version}";
    private readonly IFileSystem _fileSystem;
    private readonly ICancellationTokenProvider _cancellationTokenProvider;

    public YarnLockParser(IFileSystem fileSystem, ICancellationTokenProvider cancellationTokenProvider)
    {
        _fileSystem = fileSystem;
        _cancellationTokenProvider = cancellationTokenProvider;
    }

    /// <summary>
    /// Accepts the file only if its second line is exactly "# yarn lockfile v1". The first line's
    /// content is not checked, and a file with fewer than two lines is rejected.
    /// </summary>
    public async Task<bool> ValidateFile(string lockFilePath)
    {
        await using var stream = _fileSystem.File.OpenRead(lockFilePath);
        using var reader = new StreamReader(stream);

        var cancellationToken = _cancellationTokenProvider.GetScanCancellationToken().ScanCombinedCancellationToken;

        var firstLine = await reader.ReadLineAsync(cancellationToken);
        if (firstLine == null) return false;

        var yarnVersionString = await reader.ReadLineAsync(cancellationToken);
        if (yarnVersionString == null) return false;
        if (!yarnVersionString.Equals("# yarn lockfile v1")) return false;
        return true;
    }

    public async Task<Dictionary<string, YarnPackageLockDependency>> ParseFile(string lockFilePath)
    {
        await using var stream = _fileSystem.File.OpenRead(lockFilePath);
        using var reader = new StreamReader(stream);

        var cancellationToken = _cancellationTokenProvider.GetScanCancellationToken().ScanCombinedCancellationToken;

        // Discards the two header lines without checking them.
        await reader.ReadLineAsync(cancellationToken);
        await reader.ReadLineAsync(cancellationToken);

        var packages = new Dictionary<string, YarnPackageLockDependency>();
        var packageInfo = new List<string>();
        while (await reader.ReadLineAsync(cancellationToken) is { } line)
        {
            // A blank line closes the current block.
            if (line == string.Empty)
            {
                if (packageInfo.Count > 0)
                {
                    ParsePackageString(packageInfo, packages);
                }

                packageInfo.Clear();
                continue;
            }

            // An unindented line starts a new entry, so the pending block is flushed even when no
            // blank line separates two entries.
            if (packageInfo.Count > 0 && !line.StartsWith(" "))
            {
                ParsePackageString(packageInfo, packages);
                packageInfo.Clear();
            }

            packageInfo.Add(line);
        }

        // Flushes the last block when the file does not end with a blank line.
        if (packageInfo.Any())
        {
            ParsePackageString(packageInfo, packages);
        }

        return packages;
    }

    private static void ParsePackageString(IList<string> packageRows, IDictionary<string, YarnPackageLockDependency> dependencies)
    {
        var packageItem = new YarnPackageLockDependency();

        // Strips every quote and the trailing colon from the header row, so a quoted a@^1.0.0
        // followed by ", a@^1.1.0:" becomes "a@^1.0.0, a@^1.1.0". The dependency provider splits
        // this key on ", ".
        var packageKeys = packageRows[0].Replace("\"", "").TrimEnd(':');

        for (int i = 1; i < packageRows.Count; i++)
        {
            string currentRow = packageRows[i].Replace("\"", "");

            if (currentRow.StartsWith("  version"))
            {
                // Takes the last space-separated token, so "  version 1.2.3" yields 1.2.3.
                packageItem.Version = currentRow.Split(" ").Last();
            }
            else if (currentRow.StartsWith("  resolved"))
            {
                packageItem.Resolved = currentRow.Split(" ").Last();
            }
            else if (currentRow.StartsWith("  integrity"))
            {
                packageItem.Integrity = currentRow.Split(" ").Last();
            }
            else if (currentRow.StartsWith("  dependencies:"))
            {
                // Passes the raw following rows, quotes still present, which the dependency
                // pattern strips. i then jumps past the consumed rows so they are not read again
                // as fields.
                var followingRows = packageRows.Skip(i + 1).ToList();
                packageItem.Dependencies = ParseDependencies(followingRows);
                if (packageItem.Dependencies != null)
                    i += packageItem.Dependencies.Count;
            }
            else if (currentRow.StartsWith("  optionalDependencies:"))
            {
                var followingRows = packageRows.Skip(i + 1).ToList();
                packageItem.OptionalDependencies = ParseDependencies(followingRows);
                if (packageItem.OptionalDependencies != null)
                    i += packageItem.OptionalDependencies.Count;
            }
        }

        // A later block with the same key replaces an earlier one.
        dependencies[packageKeys] = packageItem;
    }

    private static List<string> ParseDependencies(IList<string> packageRows)
    {
        var dependencies = new List<string>();
        foreach (var row in packageRows)
        {
            // The first row not indented by four spaces ends the list.
            if (!row.StartsWith("    "))
            {
                return dependencies;
            }

            // A row that does not match the pattern is kept as it is, apart from trimming.
            dependencies.Add(Regex.Replace(row, PackageVersionChildPattern, PackageVersionChildReplacePattern, RegexOptions.Compiled).Trim());
        }

        return dependencies;
    }
}
