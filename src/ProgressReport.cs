namespace App.Media;

public enum ReportState
{
    Writing,
    Verifying
}

public sealed class ProgressReport
{
    private readonly ReportState state;
    private readonly ulong chunkIndex;

    public ProgressReport(ReportState state, ulong chunkIndex)
    {
        this.state = state;
        this.chunkIndex = chunkIndex;
    }

    public ReportState ast()
    {
        return state;
    }

    public ulong ho()
    {
        return chunkIndex;
    }
}
