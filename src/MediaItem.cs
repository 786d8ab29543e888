namespace App.Media;

/// <summary>
/// One attached drive as the wizard lists and tests it.
/// </summary>
public sealed class MediaItem
{
    internal string path = string.Empty;
    internal string model;
    internal string serialNumber;
    internal string vendor;

    public string DisplayName { get; set; }

    public string SubLabel { get; set; }

    public string MediaSubType { get; set; }

    public string CapacityText { get; set; }

    /// <summary>
    /// An absolute URI of the drive picture.
    /// </summary>
    public string IconUri { get; set; }

    /// <summary>
    /// Null when the disk behind the item is not known.
    /// </summary>
    public ItemMetadata Source { get; set; }

    /// <summary>
    /// The device id, which the item list compares to exclude drives. Never null.
    /// </summary>
    public string DeviceId { get; set; } = string.Empty;

    public string PnpDeviceId { get; set; }

    /// <summary>
    /// The root of the drive's volume, such as E:\, or empty text when it has none.
    /// </summary>
    public string GetPath()
    {
        return path;
    }

    public string GetModel()
    {
        return model;
    }

    public string GetSerialNumber()
    {
        return serialNumber;
    }

    public string GetVendor()
    {
        return vendor;
    }
}
