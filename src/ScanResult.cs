namespace App.Media;

/// <summary>
/// The outcome of looking the tested disk up again after the run.
/// </summary>
public sealed class ScanResult
{
    private readonly bool passed;
    private readonly string errorMessage;
    private readonly string details;

    public ScanResult(bool passed, string errorMessage, string details)
    {
        this.passed = passed;
        this.errorMessage = errorMessage;
        this.details = details;
    }

    public bool IsPassed()
    {
        return passed;
    }

    public string GetErrorMessage()
    {
        return errorMessage;
    }

    public string GetDetails()
    {
        return details;
    }
}
