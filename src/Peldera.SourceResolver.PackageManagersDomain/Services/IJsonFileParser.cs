namespace Peldera.SourceResolver.PackageManagersDomain.Services;

/// <summary>
/// Service for parsing json files.
/// </summary>
public interface IJsonFileParser
{ 
    /// <summary>
    /// Parse a json file to its equivalent class.
    /// </summary>
    /// <param name="filePath">Json File Path.</param>
    /// <typeparam name="T">Json's equivalent class.</typeparam>
    /// <returns>Json file object.</returns>
    T Parse<T>(string filePath);
    
    /// <summary>
    /// Parse a serialized json string to its equivalent class.
    /// </summary>
    /// <param name="serializedObject">Serialized json data.</param>
    /// <typeparam name="T">Json's equivalent class.</typeparam>
    /// <returns>Json file object.</returns>
    T ParseString<T>(string serializedObject);
    
    /// <summary>
    /// Determine whether a string is a json object or not.
    /// </summary>
    /// <param name="jsonString">String to investigate.</param>
    /// <returns>true if <paramref name="jsonString"/> is a json object. False otherwise.</returns>
    bool IsJsonObject(string jsonString);
}
