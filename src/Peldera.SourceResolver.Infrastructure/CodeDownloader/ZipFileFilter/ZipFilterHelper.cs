using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Infrastructure.CodeDownloader.ZipFileFilter;

public static class ZipFilterHelper
{
    /// <summary>
    /// Parses a comma-separated filter string into a list of filter items.
    /// </summary>
    public static List<string> ParseFilterString(string input)
    {
        var result = new List<string>();
        if (string.IsNullOrWhiteSpace(input))
            return result;

        var parts = input.Split(',');
        foreach (var part in parts)
        {
            var trimmed = part.Trim();
            if (!string.IsNullOrWhiteSpace(trimmed))
                result.Add(trimmed);
        }
        return result;
    }

    /// <summary>
    /// Converts a list of raw exclusion/inclusion patterns into compiled regex matchers.
    /// </summary>
    public static List<SearchPattern> GetPatterns(IReadOnlyList<string> patterns)
    {
        return patterns
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .Select((raw, index) =>
            {
                bool isInclude = raw[0] != '!' && raw[0] != '-';

                if (!isInclude)
                    raw = raw[1..].TrimStart();

                var regex = ConvertToRegex(raw);

                return new SearchPattern(raw, regex, isInclude, index);
            })
            .ToList();
    }

    /// <summary>
    /// Converts wildcard-based glob patterns into regex expressions.
    /// </summary>
    private static Regex ConvertToRegex(string pattern)
    {
        var regexPattern = "^" + Regex.Escape(pattern)
            .Replace("\\*\\*", ".*")
            .Replace("\\*", ".*")
            .Replace("\\?", ".") + "$";

        return new Regex(regexPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
}
