using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace App.Media;

/// <summary>
/// Step 1: the drives attached before the one to test is plugged in.
/// </summary>
public sealed partial class MediaListControl : UserControl
{
    public event Action<bool> BusyChanged;

    public MediaListControl()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs args)
    {
        // The catalog is read on a worker thread, and Next is enabled once the list shows.
        ItemListView.ItemsSource = await Task.Run(PageCatalog.GetItems);
        BusyChanged?.Invoke(true);
    }
}
