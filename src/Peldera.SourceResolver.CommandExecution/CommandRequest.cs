/*
 * Describes one command to run: its trimmed text, working directory, environment variables,
 * execution environment and a list of retry regexes that starts with two default patterns at
 * construction. Reading output is on by default and Root stays false unless set.
 */
using System.Text.RegularExpressions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution;

public sealed class CommandRequest
{
    public bool Root { get; set; }
    
    public string Command { get; set; }
    
    public bool ReadOutput { get; set; }
    
    public ExecutionEnvironment ExecutionEnvironment { get; set; }
    
    public string WorkingDirectory { get; set; }
    
    public IEnumerable<Regex> RetryRules { get; set; }
    
    public IDictionary<string, string> EnvironmentVariables { get; set; }

    public CommandRequest(
        string workingDirectory,
        string command,
        ExecutionEnvironment executionEnvironment)
        : this(workingDirectory, command, new Dictionary<string, string>(), executionEnvironment)
    {
    }
    
    /// <summary>
    /// Stores the caller's dictionary itself, not a copy, so later changes to it are seen by the
    /// request.
    /// </summary>
    public CommandRequest(
        string workingDirectory,
        string command,
        IDictionary<string, string> environmentVariables,
        ExecutionEnvironment executionEnvironment)
    {
        ReadOutput = true;
        // Trim removes surrounding whitespace and throws if command is null.
        Command = command.Trim();
        WorkingDirectory = workingDirectory;
        EnvironmentVariables = environmentVariables;
        RetryRules = GetDefaultRules();
        ExecutionEnvironment = executionEnvironment;
    }

    public CommandRequest(
        string workingDirectory,
        string command,
        IEnumerable<Regex> retryRules,
        ExecutionEnvironment executionEnvironment)
        : this(workingDirectory, command, retryRules, new Dictionary<string, string>(), executionEnvironment)
    {
    }
    
    /// <summary>
    /// Caller rules are appended after the two defaults, so the defaults come first in RetryRules;
    /// a null retryRules makes AddRange throw.
    /// </summary>
    private CommandRequest(
        string workingDirectory,
        string command,
        IEnumerable<Regex> retryRules,
        IDictionary<string, string> environmentVariables,
        ExecutionEnvironment executionEnvironment)
    {
        ReadOutput = true;
        Command = command.Trim();
        WorkingDirectory = workingDirectory;
        EnvironmentVariables = environmentVariables;
        var rules = GetDefaultRules();
        rules.AddRange(retryRules);
        RetryRules = rules;
        ExecutionEnvironment = executionEnvironment;
    }

    /// <summary>
    /// Builds a new list on each call, so appending caller rules never changes another request's
    /// rules. The first pattern matches Connection and Reset separated by whitespace in any letter
    /// case; the second matches only at the start of the text.
    /// </summary>
    private static List<Regex> GetDefaultRules() =>
        new List<Regex>()
        {
            new Regex(@"(?i)Connection\s+Reset"),
            new Regex(@"^Timeout limit exceeded for the command execution\. Retrying\.\.\.")
        };
}
