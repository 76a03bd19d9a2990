/*
 * Merges one dictionary into another, with the second dictionary's entries winning whenever both
 * hold the same key.
 */
using Peldera.Infra;
using MoreLinq.Extensions;

namespace Peldera.SourceResolver.Infrastructure.Utils
{
    public static class DictionaryExtensions
    {
        public static IDictionary<TKey, TValue> OverrideWithValuesFrom<TKey, TValue>(
            this IDictionary<TKey, TValue>? source,
            IDictionary<TKey, TValue>? second)
        {
            // A null source yields a new dictionary copied from second, or an empty one; otherwise
            // source itself is changed in place and returned.
            if (source == null)
            {
                return second == null
                    ? new Dictionary<TKey, TValue>()
                    : new Dictionary<TKey, TValue>(second);
            }

            if (second.IsNullOrEmpty())
                return source;

            // For example, source {a:1} with second {a:2, b:3} becomes {a:2, b:3}.
            second.ForEach(variable => source[variable.Key] = variable.Value);

            return source;
        }
    }
}
