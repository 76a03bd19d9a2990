/*
 * Turns the text output of a Maven dependency tree into rows. ParseProjectGav reads the first line
 * as the project's own coordinates. Parse reads every later line into a MavenTextTreeRow carrying
 * coordinates, scope, an indentation-based depth and a private-artifact flag. Each row then
 * becomes a ResolvedDependencyV2 through ResolvedDependencyCreatorV2, with the direct flag chosen
 * by the caller.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Maven.Models;

public sealed class MavenTextTreeRow : ITextTreeRow
{
    private const int MinimumProjectGavTokens = 4;
    private const int MaximumProjectGavTokens = 5;

    [SuppressMessage("Design", "CA1044:Properties should not be write only")]
    internal string ArtifactId { get; private set; } = null!;

    [SuppressMessage("Design", "CA1044:Properties should not be write only")]
    internal string GroupId { get; private set; } = null!;
    private string Scope { get; set; } = null!;
    internal string Version { get; set; } = null!;
    public int Hierarchy { get; set; }
    public bool ShouldBeIgnored { get; set; }
    public bool PotentialPrivate { get; set; }

    private static readonly string[] MavenDependencyTreeDependencyOutputPrefix = { "+- ", "\\- " };

    /// <summary>
    /// Captures group, artifact, one or more middle tokens such as packaging, then version and
    /// scope: com.x:lib:jar:1.2:compile gives version 1.2 and scope compile. If the line goes on
    /// with omitted for conflict with 1.3, Version is captured twice, and .NET's Group.Value
    /// returns the last capture, so the row takes 1.3.
    /// </summary>
    private static readonly Regex DependencyRegex =
        new(@"(?<GroupId>[^(\s:]+):(?<ArtifactId>[^(\s:]+)(:[^(\s:]+)+:(?<Version>[^(\s:]+):(?<Scope>\S+)(?<Conflict>.*?omitted for conflict with (?<Version>[^(\s:)]+))?", RegexOptions.Compiled);

    private static readonly char[] DependencyTreeLinePrefixes = { '+', '\\', '|' };
    private static readonly string[] MavenScopes = { "compile", "provided", "runtime", "test", "system", "import" };

    public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect) =>
        ResolvedDependencyCreatorV2.CreateMaven(
            Guid.NewGuid(),
            GroupId,
            ArtifactId,
            Version,
            isDirect,
            Scope.IsDevelopmentScope(),
            PotentialPrivate,
            ResolvingModuleType.Maven,
            Scope.IsProvidedScope());

    /// <summary>
    /// Drops the first line, which holds the project coordinates. Every other non-blank line must
    /// contain a branch marker, or GetHierarchyLevel throws and the whole parse fails.
    /// </summary>
    public static IReadOnlyCollection<MavenTextTreeRow> Parse(
        Dictionary<string, string> potentialPrivate,
        string rawOutput) =>
        SplitOutputLines(rawOutput)
            .Skip(1)
            .Select(outputLine => ParseLine(potentialPrivate, outputLine))
            .ToList();

    /// <summary>
    /// Parses the project coordinates from the first line of a dependency tree output, e.g:
    /// com.example:demo:jar:0.0.1-SNAPSHOT
    /// Returns null when the output carries no project coordinates.
    /// </summary>
    public static MavenGav? ParseProjectGav(string rawOutput)
    {
        if (string.IsNullOrWhiteSpace(rawOutput))
        {
            return null;
        }

        // Only the first non-empty line is examined, trimmed. A leading +, \ or | means the output
        // starts directly with dependency rows.
        var coordinatesLine = SplitOutputLines(rawOutput).FirstOrDefault()?.Trim();
        if (string.IsNullOrEmpty(coordinatesLine) || DependencyTreeLinePrefixes.Contains(coordinatesLine[0]))
        {
            return null;
        }

        // Expected project coordinates: four or five tokens ending with the version; a trailing scope marks a dependency line.
        var tokens = coordinatesLine.Split(':', StringSplitOptions.TrimEntries);
        if (tokens.Length < MinimumProjectGavTokens || tokens.Length > MaximumProjectGavTokens
                                                    || tokens.Any(string.IsNullOrEmpty))
        {
            return null;
        }

        // For example, g:a:jar:1.0:compile has five tokens but ends in a scope, so it returns
        // null. com.example:demo:jar:tests:1.0 yields group com.example, artifact demo and version
        // 1.0.
        var lastToken = tokens[^1];
        return MavenScopes.Contains(lastToken)
            ? null
            : new MavenGav(tokens[0], tokens[1], lastToken);
    }

    private static string[] SplitOutputLines(string rawOutput) =>
        rawOutput.Split(new[] { "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// Takes the later of the two marker positions and adds the marker length of 3. So +- at column
    /// 0 gives 3, and |  \- with the marker at column 3 gives 6. A line with neither marker throws.
    /// </summary>
    private static int GetHierarchyLevel(string outputLine)
    {
        var nearestDependencyIndex = MavenDependencyTreeDependencyOutputPrefix.Max(outputLine.IndexOf);
        if (nearestDependencyIndex < 0)
        {
            throw new Exception(
                $"Failed to parse maven raw dependency line. expected to start with one of: {string.Join(",", MavenDependencyTreeDependencyOutputPrefix)}. got: {outputLine}");
        }

        return nearestDependencyIndex + MavenDependencyTreeDependencyOutputPrefix.Max(s => s.Length);
    }

    /// <summary>
    /// If the regex can't match a line, its fields come out as empty strings, because unmatched
    /// groups return empty values. The private lookup uses group:artifact as its key. An empty
    /// listed version matches any version; any other listed version must equal the parsed Version.
    /// </summary>
    private static MavenTextTreeRow ParseLine(
        IReadOnlyDictionary<string, string> potentialPrivate,
        string outputLine)
    {
        var hierarchyLevel = GetHierarchyLevel(outputLine);

        var dependencyMatch = DependencyRegex.Match(outputLine);
        var artifactKey = dependencyMatch.Groups["GroupId"].Value + ":" + dependencyMatch.Groups["ArtifactId"].Value;

        var isListedAsPrivate = potentialPrivate.TryGetValue(artifactKey, out var version);

        return new MavenTextTreeRow
        {
            GroupId = dependencyMatch.Groups["GroupId"].Value,
            ArtifactId = dependencyMatch.Groups["ArtifactId"].Value,
            Version = dependencyMatch.Groups["Version"].Value,
            Scope = dependencyMatch.Groups["Scope"].Value,
            Hierarchy = hierarchyLevel,
            PotentialPrivate = isListedAsPrivate && (version == string.Empty ||
                                               version == dependencyMatch.Groups["Version"].Value)
        };
    }
}
