/*
 * Records whether a process's standard error and standard output are to be captured, with factory
 * methods for the four combinations and a label computed once in the constructor.
 */
namespace Peldera.SourceResolver.CommandExecution;

public readonly struct ProcessCapture
{
    public bool CaptureError { get; }

    public bool CaptureOutput { get; }

    private readonly string _stringRepresentation;

    public ProcessCapture(bool captureError, bool captureOutput)
    {
        CaptureError = captureError;

        CaptureOutput = captureOutput;

        // Joins the set flags with " | ", so both give "CaptureError | CaptureOutput". Neither
        // gives an empty string, which ToString shows as NoCapture, as it does for
        // default(ProcessCapture), whose field is null.
        _stringRepresentation = (CaptureError ? "CaptureError" : "")
                                + ((CaptureError && CaptureOutput) ? " | " : "")
                                + (CaptureOutput ? "CaptureOutput" : "");
    }

    public static ProcessCapture Output() => new(false, true);

    public static ProcessCapture Error() => new(true, false);

    public static ProcessCapture Both() => new(true, true);

    public static ProcessCapture None() => new(false, false);

    public override string ToString() => string.IsNullOrEmpty(_stringRepresentation) ? "NoCapture" : _stringRepresentation;
}
