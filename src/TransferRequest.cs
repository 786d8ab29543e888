namespace App.Media;

public enum RequestFlag
{
    /// <summary>
    /// Writes every chunk.
    /// </summary>
    Full,

    /// <summary>
    /// Writes and verifies the first chunk only.
    /// </summary>
    Quick
}

/// <summary>
/// What a run of <see cref="CheckService"/> writes: the disk, the chunk size and where.
/// </summary>
public sealed class TransferRequest
{
    /// <summary>
    /// The chunk size of the full run, which the quick capacity check uses too.
    /// </summary>
    public const ulong DefaultChunkSize = 100000000UL;

    internal RequestFlag flag;
    internal bool verify;
    internal string folder;

    public ItemMetadata Source { get; set; }

    public ulong ChunkSize { get; set; }

    public void SetFlag(RequestFlag value)
    {
        flag = value;
    }

    /// <summary>
    /// Whether each chunk is read back after writing.
    /// </summary>
    public void SetVerify(bool value)
    {
        verify = value;
    }

    public void SetFolder(string value)
    {
        folder = value;
    }
}
