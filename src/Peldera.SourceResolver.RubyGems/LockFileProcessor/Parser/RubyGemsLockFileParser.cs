/*
 * Parses Gemfile.lock text line by line, deciding each line by its count of leading spaces. Column
 * 0 starts a section. Inside a source section, 2 spaces hold an option, 4 a spec and 6 or more a
 * requirement of the current spec. Inside DEPENDENCIES, 2 spaces hold a direct gem. A source is
 * stored when the next header or the end of the text closes it. Each call clears the previous
 * results, so one instance holds one file at a time.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

/// <summary>
/// Reads the sections of a Bundler lock file (Gemfile.lock).
/// </summary>
public sealed class RubyGemsLockFileParser : IRubyGemsLockFileParser
{
    /// <summary>
    /// Only these headers open a source. Any other section's lines are ignored, except those of
    /// DEPENDENCIES.
    /// </summary>
    private static readonly string[] SourceSections = ["GEM", "GIT", "PATH", "PLUGIN SOURCE"];
    /// <summary>
    /// The name stops at whitespace, '(' or '!'. Examples: "rack (&gt;= 2.0, &lt; 4)" gives name
    /// rack and version text "&gt;= 2.0, &lt; 4"; "rails!" gives name rails, with the pinned group
    /// matched.
    /// </summary>
    private static readonly Regex EntryRegex = new(@"^(?<name>[^\s(!]+)(?: \((?<version>[^)]*)\))?(?<pinned>!)?$", RegexOptions.Compiled);
    /// <summary>
    /// The space after the colon is optional. "specs:" also matches, with an empty value, which is
    /// why it is excluded below.
    /// </summary>
    private static readonly Regex OptionRegex = new(@"^(?<key>[a-z_]+): ?(?<value>.*)$", RegexOptions.Compiled);

    private readonly IExtendedLogger _logger;
    private readonly List<RubyGemsLockFileSource> _sources = [];
    private readonly List<RubyGemsLockFileRequirement> _dependencies = [];

    public RubyGemsLockFileParser(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public IReadOnlyList<RubyGemsLockFileSource> Sources => _sources;
    public IReadOnlyList<RubyGemsLockFileRequirement> Dependencies => _dependencies;

    public void ProcessFile(string lockFileContent, string lockFilePath)
    {
        _sources.Clear();
        _dependencies.Clear();

        string section = null;
        string sourceType = null;
        var options = new Dictionary<string, IList<string>>();
        List<RubyGemsLockFileSpec> specs = null;
        RubyGemsLockFileSpec currentSpec = null;

        // Removing carriage returns lets CRLF and LF files split into the same lines.
        foreach (var rawLine in lockFileContent.Replace("\r", string.Empty).Split('\n'))
        {
            if (string.IsNullOrWhiteSpace(rawLine))
            {
                continue;
            }

            // Only spaces count as indent, so a tab-indented line is read at a different level.
            var indent = rawLine.Length - rawLine.TrimStart(' ').Length;
            var line = rawLine.Trim();

            if (indent == 0)
            {
                // A new header closes the previous source before its state is replaced.
                CloseSource(sourceType, options, specs);
                section = line;
                sourceType = SourceSections.Contains(line) ? line : null;
                options = new Dictionary<string, IList<string>>();
                specs = sourceType is null ? null : [];
                currentSpec = null;
                continue;
            }

            if (sourceType is not null)
            {
                if (indent == 2)
                {
                    var option = OptionRegex.Match(line);
                    if (option.Success && option.Groups["key"].Value != "specs")
                    {
                        var key = option.Groups["key"].Value;
                        // A repeated key gathers every value, e.g. several remote lines in one
                        // section.
                        if (!options.TryGetValue(key, out var values))
                        {
                            options[key] = values = new List<string>();
                        }
                        values.Add(option.Groups["value"].Value);
                    }
                }
                else if (indent == 4)
                {
                    var entry = EntryRegex.Match(line);
                    if (!entry.Success)
                    {
                        _logger.Debug("Skipping unreadable spec line '" + line + "' in '" + lockFilePath + "'");
                        // Clearing currentSpec keeps the unreadable spec's own requirement lines
                        // from being attached to the previous spec.
                        currentSpec = null;
                        continue;
                    }

                    var (version, platform) = SplitPlatform(entry.Groups["version"].Value);
                    currentSpec = new RubyGemsLockFileSpec { Name = entry.Groups["name"].Value, Version = version, Platform = platform };
                    // specs is never null here, because it is created whenever sourceType is set.
                    specs!.Add(currentSpec);
                }
                else if (indent >= 6 && currentSpec is not null)
                {
                    var requirement = ToRequirement(line);
                    if (requirement is not null)
                    {
                        currentSpec.Dependencies.Add(requirement);
                    }
                }
                // This keeps source section lines from reaching the DEPENDENCIES check below.
                continue;
            }

            if (section == "DEPENDENCIES" && indent == 2)
            {
                var requirement = ToRequirement(line);
                if (requirement is not null)
                {
                    _dependencies.Add(requirement);
                }
            }
        }

        // Closes a source that runs to the end of the text, since no later header will close it.
        CloseSource(sourceType, options, specs);
    }

    private void CloseSource(string sourceType, IDictionary<string, IList<string>> options, List<RubyGemsLockFileSpec> specs)
    {
        if (sourceType is null)
        {
            return;
        }

        // The "remote" values are taken out of the options into Remotes. With no remote line,
        // Remotes is an empty list.
        var source = new RubyGemsLockFileSource
        {
            Type = sourceType,
            Options = options.RemoveKey("remote", out var remotes),
            Remotes = remotes ?? new List<string>()
        };
        source.Specs.AddRange(specs!);
        _sources.Add(source);
    }

    private static RubyGemsLockFileRequirement ToRequirement(string line)
    {
        var entry = EntryRegex.Match(line);
        if (!entry.Success)
        {
            return null;
        }

        // An entry without parentheses gets a null requirement instead of an empty string.
        var requirement = entry.Groups["version"].Value;
        return new RubyGemsLockFileRequirement
        {
            Name = entry.Groups["name"].Value,
            Requirement = requirement.Length == 0 ? null : requirement,
            IsPinned = entry.Groups["pinned"].Success
        };
    }

    // Bundler writes platform specific gems as "version-platform" (gem versions themselves never hold a '-').
    private static (string version, string platform) SplitPlatform(string versionAndPlatform)
    {
        // Only the first '-' splits. Example: "1.15.4-x86_64-linux" gives version 1.15.4 and
        // platform x86_64-linux; "2.0.1" gives a null platform.
        var separator = versionAndPlatform.IndexOf('-');
        return separator < 0
            ? (versionAndPlatform, null)
            : (versionAndPlatform[..separator], versionAndPlatform[(separator + 1)..]);
    }
}
