/*
 * Immutable form of one parsed filter: its glob without the '!' or '-' prefix, its compiled regex,
 * whether it includes, and its position.
 */
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Infrastructure.CodeDownloader.ZipFileFilter;

public sealed class SearchPattern
{
    public string Pattern { get; }
    public Regex Regex { get; }
    public bool IsInclude { get; }
    public int Index { get; }

    public SearchPattern(string pattern, Regex regex, bool isInclude, int index)
    {
        Pattern = pattern;
        Regex = regex;
        IsInclude = isInclude;
        Index = index;
    }
}
