/*
 * CheckService reports the chunk it is about to handle. It reports all Writing indexes from 0
 * first, then the Verifying ones, but only when verify is on.
 */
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

    public ReportState GetState()
    {
        return state;
    }

    public ulong GetChunkIndex()
    {
        return chunkIndex;
    }
}
