/*
 * One lock file entry: version, source, integrity, usage flags and the names of the entries it
 * depends on.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public sealed class YarnPackageLockDependency
{
    public YarnPackageLockDependency()
    {
        IsDevelopment = false;
        IsProd = false;
        // Each instance gets a fresh identifier, so entries with equal data still differ.
        NodeId = Guid.NewGuid();
    }
        
    public Guid NodeId { get; }
    /// <summary>
    /// Stays "latest" unless something sets it.
    /// </summary>
    public string Version { get; set; } = "latest";

    public string? Resolved { get; set; }

    public string? Integrity { get; set; }

    public bool IsDirect { get; set; }
    public bool IsProd { get; set; }
    public bool IsDevelopment { get; set; }
        
    public List<string> Dependencies { get; set; } = [];
    public List<string> OptionalDependencies { get; set; } = [];
        
    /// <summary>
    /// Required names come first, then optional ones, built into a new list on every read.
    /// </summary>
    public IEnumerable<string> AllDependencies => Dependencies
        .EmptyIfNull()
        .Concat(OptionalDependencies.EmptyIfNull())
        .ToList();

}
