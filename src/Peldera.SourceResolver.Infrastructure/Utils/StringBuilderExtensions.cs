/*
 * Appends one line of text preceded by the given number of spaces (used to build YAML sections).
 */
using System.Text;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public static class StringBuilderExtensions
{
    public static StringBuilder AppendIndentString(this StringBuilder builder, string text, int indent = 0) =>
        builder.Append(' ', indent).Append(text).Append('\n');
}
