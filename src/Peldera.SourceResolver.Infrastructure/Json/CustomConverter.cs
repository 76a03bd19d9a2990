/*
 * Serializes objects to JSON and reads them back with Newtonsoft.Json default settings, over file
 * paths, caller streams or strings. File access goes through the injected IFileSystem, so paths
 * are resolved by that abstraction. Each method logs any failure at error level and rethrows the
 * original exception, so callers still see it.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Infrastructure.Json;

public sealed class CustomConverter : ICustomConverter
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public CustomConverter(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task SerializeToStream(object value, Stream fileStream)
    {
        try
        {
            // The writer closes fileStream when it is disposed, so the caller's stream is no
            // longer usable after this method returns.
            await using var streamWriter = new StreamWriter(fileStream);
            await using var jsonWriter = new JsonTextWriter(streamWriter);
            var serializer = new JsonSerializer();
            serializer.Serialize(jsonWriter, value);
            await jsonWriter.FlushAsync();
        }
        catch (Exception exception)
        {
            _logger.Error("Something went wrong serializing the object.", exception);
            throw;
        }
    }

    public async Task SerializeToJsonFile(object value, string fullPath, bool ignoreNullValues = false)
    {
        try
        {
            // FileMode.Create creates the file or truncates an existing one, so a shorter document
            // never leaves old bytes behind.
            await using var fileStream = _fileSystem.File.Open(fullPath, FileMode.Create);
            await using var streamWriter = new StreamWriter(fileStream);
            await using var jsonWriter = new JsonTextWriter(streamWriter);
            // With ignoreNullValues, properties holding null are left out of the file instead of
            // being written as null.
            var serializer = ignoreNullValues ?
                new JsonSerializer { NullValueHandling = NullValueHandling.Ignore } :
                new JsonSerializer();
            serializer.Serialize(jsonWriter, value);
            await jsonWriter.FlushAsync();
        }
        catch (Exception exception)
        {
            _logger.Error("Something went wrong serializing the object.", exception);
            throw;
        }
    }

    public async Task<T> DeserializeFromString<T>(string fileContent)
    {
        try
        {
            // The string is copied into a memory stream and then read with the same reader chain
            // as the file variant.
            await using var fileStream = await GenerateStreamFromString(fileContent);
            using var streamReader = new StreamReader(fileStream);
            await using var jsonReader = new JsonTextReader(streamReader);
            var serializer = new JsonSerializer();
            return serializer.Deserialize<T>(jsonReader);
        }
        catch (Exception exception)
        {
            _logger.Error("Something went wrong deserializing from string.", exception);
            throw;
        }
    }

    public async Task<T> DeserializeFromJsonFile<T>(string fullPath)
    {
        try
        {
            await using var fileStream = _fileSystem.File.OpenRead(fullPath);
            using var streamReader = new StreamReader(fileStream);
            await using var jsonReader = new JsonTextReader(streamReader);
            var serializer = new JsonSerializer();
            return serializer.Deserialize<T>(jsonReader);
        }
        catch (Exception exception)
        {
            _logger.Error("Something went wrong deserializing the file. File path: " + fullPath, exception);
            throw;
        }
    }

    /// <summary>
    /// Synchronous counterpart; disposing the reader also closes the caller's stream.
    /// </summary>
    public T DeserializeFromStream<T>(Stream fileStream)
    {
        try
        {
            using var streamReader = new StreamReader(fileStream);
            using var jsonReader = new JsonTextReader(streamReader);
            var serializer = new JsonSerializer();

            return serializer.Deserialize<T>(jsonReader);
        }
        catch (Exception exception)
        {
            _logger.Error("Something went wrong deserializing from the stream.", exception);
            throw;
        }
    }

    /// <summary>
    /// Writes the text with the default StreamWriter encoding, UTF-8, which the default
    /// StreamReader then reads back.
    /// </summary>
    private static async Task<Stream> GenerateStreamFromString(string content)
    {
        var stream = new MemoryStream();
        var writer = new StreamWriter(stream);
        await writer.WriteAsync(content);
        await writer.FlushAsync();
        // Rewinding is needed because writing leaves the position at the end, where a reader would
        // see no content.
        stream.Position = 0;
        // The writer is left undisposed; disposing it would close the memory stream before it is
        // returned.
        return stream;
    }
}
