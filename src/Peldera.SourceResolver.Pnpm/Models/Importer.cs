/*
 * YAML model of one pnpm importer: its prod and dev dependency maps, keyed by package name, plus a
 * name-to-specifier map.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace Peldera.SourceResolver.Pnpm.Models;

public class Importer
{
    [YamlMember(Alias = "dependencies")]
    public Dictionary<string, ImporterInfo> Dependencies { get; init; } = new();

    [YamlMember(Alias = "devDependencies")]
    public Dictionary<string, ImporterInfo> DevDependencies { get; init; } = new();

    [YamlMember(Alias = "specifiers")]
    public Dictionary<string, string> Specifiers { get; init; } = new();
}

/// <summary>
/// ImporterInfoConverter can build this from either a bare version scalar or a mapping.
/// </summary>
public class ImporterInfo
{
    [YamlMember(Alias = "version")]
    public string Version { get; init; }
    
    [YamlMember(Alias = "specifier")]
    public string Specifier { get; init; }
}
