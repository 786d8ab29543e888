using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace App.Media;

/// <summary>
/// Step 4: the drive to test and the folder the run writes to.
/// </summary>
public sealed partial class ItemDetailsPanel : UserControl
{
    private readonly MediaItem item;

    public event Action<MediaItem> ItemSelected;

    public event Action<bool> AvailabilityChanged;

    public ItemDetailsPanel(MediaItem item, string folder)
    {
        this.item = item;
        InitializeComponent();
        NameText.Text = item.DisplayName;
        PathText.Text = item.GetPath();
        ModelText.Text = item.GetModel();
        SerialText.Text = item.GetSerialNumber();
        CapacityText.Text = item.CapacityText;
        FolderText.Text = folder;
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs args)
    {
        // The drive is looked up again by its device id, so a pulled drive keeps Next disabled.
        MediaItem fresh = await Task.Run(() => PageCatalog.GetItems().FirstOrDefault(candidate => candidate.DeviceId.Equals(item.DeviceId, StringComparison.OrdinalIgnoreCase)));
        if (fresh != null)
        {
            ItemSelected?.Invoke(fresh);
        }
        AvailabilityChanged?.Invoke(fresh != null);
    }
}

