/*
 * YAML model of one snapshots entry: the name-to-version maps of its regular and optional
 * dependencies. The V9 parser follows both maps to link child nodes and to spread dev status.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace Peldera.SourceResolver.Pnpm.Models;

public class SnapshotInfo
{
    [YamlMember(Alias = "dependencies")]
    public Dictionary<string, string> Dependencies { get; init; } = new();

    /// <summary>
    /// reference - https://github.com/pnpm/pnpm/blob/8653059f4d3bd4fbae18195ffefea57793beb494/dev/types/src/legacy-lockfile.ts#L62
    /// </summary>
    [YamlMember(Alias = "optionalDependencies")]
    public Dictionary<string, string> OptionalDependencies { get; init; } = new();
}
