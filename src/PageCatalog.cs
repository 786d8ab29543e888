using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace App.Media;

/// <summary>
/// The USB disks attached now, read from WMI. Windows only.
/// </summary>
public static class PageCatalog
{
    private const string DrivePicture = "pack://application:,,,/Images/drive.png";
    private const string UsbDiskQuery = "SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'";

    public static List<MediaItem> GetItems()
    {
        List<MediaItem> items = new List<MediaItem>();
        using ManagementObjectSearcher searcher = new ManagementObjectSearcher(UsbDiskQuery);
        foreach (ManagementObject disk in searcher.Get())
        {
            // Size is missing while a card reader holds no card, and then counts as 0.
            ulong size = Convert.ToUInt64(disk["Size"]);
            items.Add(new MediaItem
            {
                DisplayName = disk["Caption"] as string,
                SubLabel = disk["InterfaceType"] as string,
                MediaSubType = disk["MediaType"] as string,
                CapacityText = ByteFormatter.Format(size),
                IconUri = DrivePicture,
                Source = new ItemMetadata(Convert.ToInt32(disk["Index"]), disk["PNPDeviceID"] as string, size),
                DeviceId = disk["DeviceID"] as string ?? string.Empty,
                PnpDeviceId = disk["PNPDeviceID"] as string,
                path = GetVolumeRoot(disk),
                model = disk["Model"] as string,
                serialNumber = disk["SerialNumber"] as string,
                vendor = disk["Manufacturer"] as string
            });
        }
        return items;
    }

    /// <summary>
    /// Whether the disk with this index is still attached. The transfer page asks every second,
    /// so the volumes are not looked up.
    /// </summary>
    public static bool IsAttached(int index)
    {
        using ManagementObjectSearcher searcher = new ManagementObjectSearcher(UsbDiskQuery);
        return searcher.Get().Cast<ManagementObject>().Any(disk => Convert.ToInt32(disk["Index"]) == index);
    }

    /// <summary>
    /// The first volume on the disk's partitions, as its root such as E:\, or empty text.
    /// </summary>
    private static string GetVolumeRoot(ManagementObject disk)
    {
        foreach (ManagementObject partition in disk.GetRelated("Win32_DiskPartition"))
        {
            foreach (ManagementObject volume in partition.GetRelated("Win32_LogicalDisk"))
            {
                return volume["DeviceID"] + "\\";
            }
        }
        return string.Empty;
    }
}
