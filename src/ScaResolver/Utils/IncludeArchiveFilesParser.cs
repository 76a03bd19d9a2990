/*
 * Normalises user-supplied archive extensions into a lowercase, duplicate-free list, dropping
 * blank entries and any entry that holds a wildcard character.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScaResolver.Utils
{
    public static class IncludeArchiveFilesParser
    {
        private static readonly char[] WildcardCharacters = { '*', '?', '!', '[', ']' };

        public static ICollection<string> Parse(ICollection<string> entries)
        {
            if (entries == null || entries.Count == 0)
            {
                return new List<string>();
            }

            var normalized = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var entry in entries)
            {
                var value = (entry ?? string.Empty).Trim();

                if (value.StartsWith('.'))
                {
                    // TrimStart removes every leading dot, so both ..zip and .zip become zip.
                    value = value.TrimStart('.');
                }

                // Example: .ZIP, zip, *.jar and " Tar " give zip and tar, because the set ignores
                // case and *.jar is rejected for its asterisk.
                if (IsValidExtension(value))
                {
                    normalized.Add(value.ToLowerInvariant());
                }
            }

            return normalized.ToList();
        }

        private static bool IsValidExtension(string entry)
        {
            return !string.IsNullOrWhiteSpace(entry)
                   && entry.IndexOfAny(WildcardCharacters) < 0;
        }
    }
}
