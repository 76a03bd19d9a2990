using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.PackageManagersDomain.Extensions;

public static class ToolVersionParser
{
    /// <summary>Returns the regex's "version" group in a tool's version output, or an empty string when it is not there.</summary>
    public static string ParseToolVersion(IExtendedLogger logger, string toolName, string output, Regex versionRegex)
    {
        var match = versionRegex.Match(output);
        if (match.Success)
        {
            return match.Groups["version"].Value.Trim();
        }

        logger.Warning($"Could not read the {toolName} version from: {output}");
        return string.Empty;
    }
}
