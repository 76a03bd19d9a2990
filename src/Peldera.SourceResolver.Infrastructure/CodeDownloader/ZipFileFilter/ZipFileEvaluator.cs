namespace Peldera.SourceResolver.Infrastructure.CodeDownloader.ZipFileFilter;

public sealed class ZipFileEvaluator
{
    private readonly List<SearchPattern> _patterns;
    private const string FileNameDormeViaResults = ".dormevia-results.json";

    public ZipFileEvaluator(string filters)
    {
        var parsedFilters = ZipFilterHelper.ParseFilterString(filters);
        _patterns = ZipFilterHelper.GetPatterns(parsedFilters);
    }

    /// <summary>
    /// Validate if a zip file is considered protected.
    /// </summary>
    /// <param name="entryName"> Path to check. </param>
    public bool IsZipFileProtected(string entryName)
    {
        return Normalize(entryName).EndsWith(FileNameDormeViaResults);
    }

    /// <summary>
    /// Validate if a zip file is to exclude from the result.
    /// </summary>
    /// <param name="entryName"> Path to check. </param>
    public bool IsZipFileToExclude(string entryName)
    {
        var normalized = Normalize(entryName);

        if (_patterns.Count == 0)
            return false;

        return EvaluatePathInternal(normalized);
    }

    private bool EvaluatePathInternal(string normalizedPath)
    {
        bool? included = null;
        bool? hasInclude = null;

        foreach (var filter in _patterns)
        {
            var match = filter.Regex.IsMatch(normalizedPath);

            if (!match && filter.Pattern.StartsWith("**/"))
            {
                match = filter.Regex.IsMatch("/" + normalizedPath);
            }

            if (match)
            {
                included = filter.IsInclude;
            }
            else if (filter.Index == 0 && filter.IsInclude)
            {
                hasInclude = true;
            }
        }

        return !(included ?? !(hasInclude ?? false));
    }

    private static string Normalize(string path) => path.Replace('\\', '/');
}
