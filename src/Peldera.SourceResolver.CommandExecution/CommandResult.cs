/*
 * Holds a command's output, error text and exit code, deriving Success from a zero exit code.
 */
namespace Peldera.SourceResolver.CommandExecution;

public sealed class CommandResult
{
    public bool Success { get; }

    public int ExitCode { get; }

    public string Error { get; }

    public string Output { get; }

    public CommandResult()
        : this(string.Empty, string.Empty, 0)
    {
    }

    public CommandResult(string output, string error, int exitCode)
    {
        Output = output;
        Error = error;
        ExitCode = exitCode;
        Success = exitCode == 0;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so Error is empty, ExitCode 0 and Success true
    /// before Output is set.
    /// </summary>
    public CommandResult(string output)
        : this()
    {
        Output = output;
    }
}
