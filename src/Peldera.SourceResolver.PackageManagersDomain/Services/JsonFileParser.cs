/*
 * Reads JSON with Newtonsoft.Json. Files are read as text through the injected file system, then
 * deserialized into the requested type.
 */
using System.IO.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Services;

public sealed class JsonFileParser(IFileSystem fileSystem) : IJsonFileParser
{
    public T Parse<T>(string filePath) => ParseString<T>(fileSystem.File.ReadAllText(filePath));

    public T ParseString<T>(string serializedObject) => JsonConvert.DeserializeObject<T>(serializedObject);

    public bool IsJsonObject(string jsonString)
    {
        try
        {
            // Arrays and scalars parse but give false; text that does not parse gives false
            // instead of throwing.
            return JToken.Parse(jsonString) is JObject;
        }
        catch (JsonReaderException)
        {
            return false;
        }
    }
}
