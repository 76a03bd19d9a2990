/*
 * Small helpers shared by configuration parsing: trimming string sequences, falling back from a
 * value to a replacement, rejecting unset strings and mapping log-level names.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScaResolver.Utils
{
    public static class CommonExtensions
    {
        public static IEnumerable<string> Trim(this IEnumerable<string> value)
        {
            return value?.Select(x => x.Trim());
        }

        /// <summary>
        /// Returns replacement when value is null or equals defaultValue, without checking
        /// replacement. A non-null string is always kept, since the default for strings is null.
        /// </summary>
        public static T Or<T>(this T value, T replacement, T defaultValue = default)
        {
            return value == null
                ? replacement
                : value.Equals(defaultValue)
                    ? replacement
                    : value;
        }

        public static string ThrowIfNull(this string argument, string argumentName)
        {
            return argument ?? throw new ArgumentException($"\"{argumentName}\" is not configured (-h for help)");
        }

        public static LogLevel ToLogLevel(this string logLevel)
        {
            // Names match without regard to case, and any unrecognised name maps to Information.
            return logLevel.ToLower() switch
            {
                "debug" => LogLevel.Debug,
                "info" => LogLevel.Information,
                "warning" => LogLevel.Warning,
                "error" => LogLevel.Error,
                "verbose" => LogLevel.Trace,
                "fatal" => LogLevel.Critical,
                _ => LogLevel.Information
            };
        }
    }
}
