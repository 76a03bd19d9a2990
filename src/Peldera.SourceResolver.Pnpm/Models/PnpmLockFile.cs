/*
 * Root YAML model of a pnpm lock file that maps its top-level sections to properties. Each map
 * starts empty, so an absent section reads as an empty map.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace Peldera.SourceResolver.Pnpm.Models;

public sealed class PnpmLockFile
{
    /// <summary>
    /// Held as a string, while IParsingStrategy compares the version as a float.
    /// </summary>
    [YamlMember(Alias = "lockfileVersion")]
    public string LockfileVersion { get; init; }

    [YamlMember(Alias = "packages")]
    public Dictionary<string, PackageInfo> Packages { get; init; } = new();

    [YamlMember(Alias = "specifiers")]
    public Dictionary<string, string> Specifiers { get; init; } = new();

    /// <summary>
    /// The values are object, so any YAML shape under each name is accepted.
    /// </summary>
    [YamlMember(Alias = "dependencies")]
    public Dictionary<string, object> Dependencies { get; init; } = new();

    [YamlMember(Alias = "devDependencies")]
    public Dictionary<string, object> DevDependencies { get; init; } = new();

    [YamlMember(Alias = "importers")]
    public Dictionary<string, Importer> Importers { get; init; } = new();

    [YamlMember(Alias = "snapshots")]
    public Dictionary<string, SnapshotInfo> Snapshots { get; init; } = new();
}
