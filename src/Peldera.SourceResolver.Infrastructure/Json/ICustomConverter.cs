/*
 * Serializes objects to streams or JSON files, optionally leaving out null values. Deserializes
 * from strings, files or streams; the stream version is synchronous.
 */
namespace Peldera.SourceResolver.Infrastructure.Json;

public interface ICustomConverter
{
    Task SerializeToStream(object value, Stream fileStream);
    Task SerializeToJsonFile(object value, string fullPath, bool ignoreNullValues = false);
    Task<T> DeserializeFromString<T>(string fileContent);
    Task<T> DeserializeFromJsonFile<T>(string fullPath);
    T DeserializeFromStream<T>(Stream fileStream);
}
