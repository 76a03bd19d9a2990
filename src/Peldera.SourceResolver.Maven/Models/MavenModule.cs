/*
 * Mutable holder that pairs a POM file path with its coordinates, its optional parent, its root
 * POM path and the names of its listed modules.
 */
namespace Peldera.SourceResolver.Maven.Models;

public sealed class MavenModule
{
    public string PomPath { get; set; } = null!;
    public MavenGav Gav { get; set; } = null!;
    public string? Parent { get; set; }
    public string RootPom { get; set; } = null!;
    public List<string> Modules { get; set; } = new();
}
