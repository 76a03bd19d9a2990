/*
 * Reads a netrc file into credentials one trimmed, non-blank line at a time. Each line is tried
 * first as a default entry and then as a machine entry. Otherwise it is read for login and
 * password values that fill the machine entry opened earlier. An entry is emitted once its
 * machine, login and password are all set, and after the loop only one default entry is kept.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Infrastructure.NetRc;

public sealed class NetRcParser : INetRcParser
{
    private const string MachinePattern = @"machine\s+(?<machine>[^\s]+)";
    /// <summary>
    /// A value is either a double-quoted string or a run of non-whitespace characters, and both
    /// branches share the group name. A quoted value is captured without its quotes, and its
    /// backslash escapes are left as written.
    /// </summary>
    private const string LoginPattern = @"login\s+(?:\""(?<login>(\\.|[^""])*)\""|(?<login>[^\s]+))";
    private const string PasswordPattern = @"password\s+(?:\""(?<password>(\\.|[^""])*)\""|(?<password>[^\s]+))";

    private readonly IFileSystem _fileSystem;
    private readonly Regex _defaultRegex = new($@"default\s+{LoginPattern}\s+{PasswordPattern}", RegexOptions.Compiled);
    private readonly Regex _machineRegex =
        new($@"{MachinePattern}(?<inline>\s+{LoginPattern}\s+{PasswordPattern}$)?", RegexOptions.Compiled);
    private readonly Regex _loginRegex = new(LoginPattern, RegexOptions.Compiled);
    private readonly Regex _passwordRegex = new(PasswordPattern, RegexOptions.Compiled);

    public NetRcParser(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public async Task<IEnumerable<NetRcCredential>> Parse(string filePath)
    {
        // A missing file throws rather than yielding an empty list.
        if (!_fileSystem.File.Exists(filePath))
        {
            throw new FileNotFoundException("File not found", filePath);
        }

        var credentials = new List<NetRcCredential>();
        var cleanedLines = (await _fileSystem.File.ReadAllLinesAsync(filePath))
            .Select(x => x.Trim())
            .Where(x => !string.IsNullOrWhiteSpace(x));

        // Holds the machine entry that is still waiting for its login and password. A new machine
        // line replaces it, which drops an entry that is still incomplete.
        NetRcCredential currentCredential = null;

        foreach (var cleanedLine in cleanedLines)
        {
            // ParseMachine returns false for a machine line without an inline pair, so that same
            // line still goes through the login and password checks below. For example, "machine
            // host login u" sets both the machine and the login.
            if (ParseDefault(cleanedLine, credentials) ||
                ParseMachine(cleanedLine, credentials, ref currentCredential))
            {
                continue;
            }

            ParseLogin(cleanedLine, currentCredential);
            ParsePassword(cleanedLine, currentCredential);

            if (currentCredential != null && currentCredential.HasFieldsSet())
            {
                credentials.Add(currentCredential);
                currentCredential = null;
            }
        }

        KeepOnlyLastDefault(credentials);

        return credentials;
    }

    private void ParsePassword(string line, NetRcCredential currentCredential)
    {
        var result = _passwordRegex.Match(line);

        if (result.Success && currentCredential != null)
        {
            currentCredential.Password = result.Groups["password"].Value;
        }
    }

    private void ParseLogin(string line, NetRcCredential currentCredential)
    {
        var result = _loginRegex.Match(line);

        if (result.Success && currentCredential != null)
        {
            currentCredential.Login = result.Groups["login"].Value;
        }
    }

    private bool ParseMachine(string line, ICollection<NetRcCredential> credentials,
        ref NetRcCredential currentCredential)
    {
        var result = _machineRegex.Match(line);

        if (!result.Success)
        {
            return false;
        }

        if (result.Groups["inline"].Success)
        {
            var machine = result.Groups["machine"].Value;
            var login = result.Groups["login"].Value;
            var password = result.Groups["password"].Value;

            credentials.Add(new NetRcCredential(machine, login, password));

            return true;
        }
            
        var machineValue = result.Groups["machine"].Value;

        currentCredential = new NetRcCredential(machineValue);

        return false;
    }

    private bool ParseDefault(string line, ICollection<NetRcCredential> credentials)
    {
        var result = _defaultRegex.Match(line);

        if (result.Success)
        {
            var defaultLogin = result.Groups["login"].Value;
            var defaultPassword = result.Groups["password"].Value;

            credentials.Add(new NetRcCredential(true, defaultLogin, defaultPassword));

            return true;
        }

        return false;
    }

    private static void KeepOnlyLastDefault(List<NetRcCredential> credentials)
    {
        // Keep only the last default credential if multiple are present
        var lastDefault = credentials.LastOrDefault(x => x.IsDefault);
        if (lastDefault != null)
        {
            // The != on this record compares values, not references. An earlier default with the
            // same login and password therefore counts as equal to the last one and stays in the
            // list.
            credentials.RemoveAll(x => x.IsDefault && x != lastDefault);
        }
    }
        
}
