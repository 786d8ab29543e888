namespace App.Media;

/// <summary>
/// The disk behind a drive: its index, a key and its size in bytes.
/// </summary>
public sealed class ItemMetadata
{
    private readonly int index;
    private readonly string key;
    private readonly ulong totalBytes;

    public ItemMetadata(int index, string key, ulong totalBytes)
    {
        this.index = index;
        this.key = key;
        this.totalBytes = totalBytes;
    }

    /// <summary>
    /// The disk index, or -1 when there is none.
    /// </summary>
    public int GetDiskIndex()
    {
        return index;
    }

    public string GetDeviceKey()
    {
        return key;
    }

    public ulong GetTotalBytes()
    {
        return totalBytes;
    }
}
