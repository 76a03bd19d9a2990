/*
 * Stand-in for the maker's shared Peldera.Infra library (not served by any registry):
 * the configuration-option attribute, argument guards and the null-safe collection helpers its callers use.
 */
namespace Peldera.Infra;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface | AttributeTargets.Class)]
public sealed class ConfigurationOptionsAttribute : Attribute
{
    public bool AllowDefault { get; set; }

    public object DefaultValue { get; set; }

    public string Name { get; set; }
}

public static class Ensure
{
    public static void NotNull(string name, object value)
    {
        if (value == null) throw new ArgumentNullException(name);
    }

    public static void NotNullOrWhitespace(string name, string value)
    {
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException($"{name} should not be empty", name);
    }

    public static void That(string message, bool condition)
    {
        if (!condition) throw new ArgumentException(message);
    }
}

public static class InfraExtensions
{
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source) action(item);
    }

    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> items)
    {
        foreach (var (key, value) in items) target[key] = value;
    }
}
