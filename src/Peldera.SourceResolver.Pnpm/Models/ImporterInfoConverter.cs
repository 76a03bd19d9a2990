/*
 * Reads an ImporterInfo from YAML in either of two shapes. A plain scalar is taken as the version.
 * In a mapping, the version and specifier keys are read case-insensitively, and any other key is
 * skipped with its nested content. Writing is not supported.
 */
using System;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace Peldera.SourceResolver.Pnpm.Models;

public sealed class ImporterInfoConverter : IYamlTypeConverter
{
    public bool Accepts(Type type)
    {
        return type == typeof(ImporterInfo);
    }

    public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
    {
        // Scalar form, such as `lodash: 4.17.21`, yields only a version, and Specifier stays null.
        if (parser.TryConsume<Scalar>(out var scalar))
        {
            return new ImporterInfo { Version = scalar.Value };
        }

        parser.Consume<MappingStart>();

        string version = null;
        string specifier = null;

        while (!parser.TryConsume<MappingEnd>(out _))
        {
            var key = parser.Consume<Scalar>().Value;
            
            if (key.Equals("version", StringComparison.OrdinalIgnoreCase))
            {
                version = parser.Consume<Scalar>().Value;
            }
            else if (key.Equals("specifier", StringComparison.OrdinalIgnoreCase))
            {
                specifier = parser.Consume<Scalar>().Value;
            }
            else
            {
                // Skipping the whole value keeps the parser on the next key, even when an unknown
                // key holds a nested mapping or sequence.
                parser.SkipThisAndNestedEvents();
            }
        }

        return new ImporterInfo
        {
            Version = version,
            Specifier = specifier,
        };
    }

    public void WriteYaml(IEmitter emitter, object value, Type type, ObjectSerializer serializer)
    {
        throw new NotSupportedException("ImporterInfoConverter is read-only.");
    }
}
