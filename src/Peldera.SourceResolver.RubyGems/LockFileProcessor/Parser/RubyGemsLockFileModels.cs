namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

/// <summary>
/// A GEM, GIT or PATH section of a Gemfile.lock.
/// </summary>
public sealed class RubyGemsLockFileSource
{
    public string Type { get; init; }
    public IList<string> Remotes { get; init; } = new List<string>();
    public IDictionary<string, IList<string>> Options { get; init; } = new Dictionary<string, IList<string>>();
    public List<RubyGemsLockFileSpec> Specs { get; } = [];
}

/// <summary>
/// A resolved gem under "specs:", e.g. "nokogiri (1.15.4-x86_64-linux)".
/// </summary>
public sealed class RubyGemsLockFileSpec
{
    public string Name { get; init; }
    public string Version { get; init; }
    public string? Platform { get; init; }
    public List<RubyGemsLockFileRequirement> Dependencies { get; } = [];
}

/// <summary>
/// A gem name with its version requirement, e.g. "rack (>= 2.0, &lt; 4)" or "rails!".
/// </summary>
public sealed class RubyGemsLockFileRequirement
{
    public string Name { get; init; }
    public string? Requirement { get; init; }
    public bool IsPinned { get; init; }
}
