/*
 * YAML model of one entry in the packages section: a dev flag, a name, a version and three
 * name-to-version dependency maps. The V9 parser reads only Version, and prefers it over the
 * version taken from the key when it is non-empty.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace Peldera.SourceResolver.Pnpm.Models;

public class PackageInfo
{
    [YamlMember(Alias = "dev")]
    public bool IsDev { get; init; }

    [YamlMember(Alias = "version")]
    public string Version { get; init; }

    [YamlMember(Alias = "name")]
    public string Name { get; init; }

    [YamlMember(Alias = "dependencies")]
    public Dictionary<string, string> Dependencies { get; init; } = new();

    [YamlMember(Alias = "devDependencies")]
    public Dictionary<string, string> DevDependencies { get; init; } = new();

    [YamlMember(Alias = "optionalDependencies")]
    public Dictionary<string, string> OptionalDependencies { get; init; } = new();
}
