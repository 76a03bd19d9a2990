namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

/// <summary>A set of file name patterns (wildcards allowed) that a scan matches files against.</summary>
public sealed class ScanFilePattern(params string[] patterns)
{
    public IReadOnlyCollection<string> Patterns { get; } = patterns;
}
