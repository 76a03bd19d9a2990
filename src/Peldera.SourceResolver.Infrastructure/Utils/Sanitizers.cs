/*
 * Filters the extra scan arguments when the scan arguments request parameter sanitization: each
 * value that fails the allow-list pattern is removed and logged at debug level with its key. The
 * same IScanArguments object is changed in place and returned.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public static class Sanitizers
{
    /// <summary>
    /// SanitizeParameterRegex represents a regular expression used to validate and sanitize input parameters.
    /// Allowed characters: alphanumeric, spaces, underscores (_), hyphens (-), equal signs (=), plus signs (+),
    /// asterisks (*), dots (.), commas (,), colons (:), at symbols (@), single quotes ('), double quotes ("),
    /// and forward/back slashes (/, \).
    /// Pattern: ^[0-9A-Za-z\s_\-=+*.,:\@\'\u0022\/\\]+$ ensures anchored full-string matches and disallows empty input.
    /// </summary>
    private static readonly Regex SanitizeParameterRegex =
        new(@"^[0-9A-Za-z\s_\-=+*.,:\@\'\u0022\/\\]+$", RegexOptions.Compiled);

    public static IScanArguments SanitizeScanArguments(IScanArguments scanArguments, IExtendedLogger logger)
    {
        // With sanitization off, every value passes through unchecked.
        if (!scanArguments.ParameterSanitization)
        {
            return scanArguments;
        }

        foreach (var (key, value) in scanArguments.AdditionalScanArguments)
        {
            // The pattern must match the whole string, so a value such as a;b fails on the
            // semicolon, and an empty value fails as well.
            if (!SanitizeParameterRegex.IsMatch(value))
            {
                scanArguments.AdditionalScanArguments.Remove(key);
                logger.Debug($"Invalid {key} optional arguments: {value}");
            }
        }

        return scanArguments;
    }
}
