using System;

namespace ScaResolver;

/// <summary>
/// Exit codes of the program
/// </summary>
public enum ErrorCodes
{
    Success = 0,
    GeneralError = 1,
    ResolutionTimeout = 2
}

/// <summary>
/// A scan failure that carries the program's exit code
/// </summary>
public class ScanExecutionException : Exception
{
    public ErrorCodes ErrorCode { get; }

    public ScanExecutionException(string message, ErrorCodes errorCode, Exception innerException) : base(message, innerException)
    {
        ErrorCode = errorCode;
    }
}
