/*
 * Helpers over option dictionaries: one reads the first value stored under the first of several
 * keys that is present, and the other copies a dictionary without one key while passing that key's
 * value out.
 */
namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

public static class LockFileOptionsExtensions
{
    public static string? GetKeyOrDefault(
        this IDictionary<string, IList<string>> options,
        params string[] keys)
    {
        // Keys are tried in the given order, and a present key with an empty list yields null
        // instead of falling back to the next key.
        var listValues = keys.Where(options.ContainsKey)
            .Select(k => options[k])
            .FirstOrDefault();

        return listValues?
            .FirstOrDefault();
    }

    public static IDictionary<TKey, TValue> RemoveKey<TKey, TValue>(
        this IDictionary<TKey, TValue> options,
        TKey key,
        out TValue value
    )
    {
        value = options.TryGetValue(key, out var existingValue) ? existingValue : default!;
        return options.ShallowClone(key);
    }

    private static IDictionary<TKey, TValue> ShallowClone<TKey, TValue>(
        this IDictionary<TKey, TValue> dict,
        params TKey[] excludingKeys
    ) => dict
        .Where(p => !excludingKeys.Contains(p.Key))
        .ToDictionary(p => p.Key, p => p.Value);
}
