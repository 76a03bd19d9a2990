/*
 * Both Newtonsoft.Json and System.Text.Json attributes map the same lower-camel-case keys, so
 * either serializer fills the object. A section absent from the JSON stays null.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;

/// <summary>
/// The dependency sections of a package.json.
/// </summary>
public sealed class PackageJsonDto
{
    [JsonProperty("dependencies")]
    [System.Text.Json.Serialization.JsonPropertyName("dependencies")]
    public Dictionary<string, string>? Dependencies { get; set; }

    [JsonProperty("devDependencies")]
    [System.Text.Json.Serialization.JsonPropertyName("devDependencies")]
    public Dictionary<string, string>? DevDependencies { get; set; }
}
