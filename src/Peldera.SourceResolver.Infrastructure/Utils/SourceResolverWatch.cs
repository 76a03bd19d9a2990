using System.Diagnostics;

namespace Peldera.SourceResolver.Infrastructure.Utils;

/// <summary>One clock for the whole run, started when it is first read.</summary>
public static class SourceResolverWatch
{
    private static readonly Stopwatch Watch = Stopwatch.StartNew();

    public static long ElapsedMilliseconds => Watch.ElapsedMilliseconds;
}
