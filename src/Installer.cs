using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace App.Media;

public static class Installer
{
    /// <summary>
    /// The scan's scenario: the given state while the disk has a size, else
    /// NonFullCapacityNoBackup.
    /// </summary>
    public static ConnectionState GetScenario(ConnectionState state, ulong size)
    {
        return size > 0 ? state : ConnectionState.NonFullCapacityNoBackup;
    }

    /// <summary>
    /// Looks the disk up again off the calling thread. A missing disk fails; under FullCapacity
    /// the disk must still report a size.
    /// </summary>
    public static Task<ScanResult> ScanAsync(int diskIndex, ConnectionState scenario, CancellationToken token)
    {
        return Task.Run(() =>
        {
            MediaItem item = PageCatalog.GetItems().FirstOrDefault(candidate => candidate.Source?.GetDiskIndex() == diskIndex);
            if (item == null)
            {
                return new ScanResult(false, $"ディスク {diskIndex} が見つかりません", null);
            }
            bool passed = scenario != ConnectionState.FullCapacity || item.Source.GetTotalBytes() > 0;
            return new ScanResult(passed, passed ? null : $"ディスク {diskIndex} の容量を読み取れません", $"{item.DisplayName} ({item.CapacityText})");
        }, token);
    }
}
