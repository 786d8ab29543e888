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
    internal RequestFlag flag;
    internal bool verify;
    internal string folder;

    public ItemMetadata aqj { get; set; }

    public ulong aqk { get; set; }

    public void ed(RequestFlag value)
    {
        flag = value;
    }

    /// <summary>
    /// Whether each chunk is read back after writing.
    /// </summary>
    public void ed(bool value)
    {
        verify = value;
    }

    public void ed(string value)
    {
        folder = value;
    }
}
