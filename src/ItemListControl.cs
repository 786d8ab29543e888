/*
 * Lists the items from PageCatalog, leaves out those in an excluded list, and reports whether an
 * item is selected. The list reloads once a second and on certain window messages. Loading runs on
 * a worker thread, and the isReloading flag keeps reloads from overlapping. After each load the
 * earlier selection is matched back by key. The timer and the message hook start in OnLoaded and
 * stop in OnUnloaded, so refreshing happens only while the control is in a window.
 */
using System;
using System.Collections.Generic;
using FakeCapacityRWChecker.WpfMock.UIStrings;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace App.Media;

public sealed partial class ItemListControl : UserControl
{
    /// <summary>
    /// Holds the caller's list by reference, so changes the caller makes to it later affect the
    /// next load.
    /// </summary>
    private readonly List<MediaItem> excludedItems;

    /// <summary>
    /// Stays null when the control has no host window, which the null-conditional calls allow.
    /// </summary>
    private HwndSource hwndSource;

    /// <summary>
    /// A reload requested while one is running is dropped, not queued; a later timer tick picks up
    /// any change.
    /// </summary>
    private bool isReloading;

    private readonly DispatcherTimer refreshTimer = new DispatcherTimer
    {
        Interval = TimeSpan.FromSeconds(1.0)
    };

    /// <summary>
    /// Raised with true when a MediaItem is selected and with false otherwise, both on user
    /// selection and after each reload.
    /// </summary>
    public event Action<bool> SelectionStateChanged;

    public MediaItem SelectedItem => ItemListView.SelectedItem as MediaItem;

    public ItemListControl(List<MediaItem> excluded)
    {
        excludedItems = excluded;
        InitializeComponent();
        base.Loaded += OnLoaded;
        base.Unloaded += OnUnloaded;
        refreshTimer.Tick += OnTimerTick;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        ApplyLabels();
        Window window = Window.GetWindow(this);
        if (window != null)
        {
            hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            hwndSource?.AddHook(WndProc);
        }
        // The returned task is not awaited, so the timer starts while the first load is still
        // running.
        ReloadAsync(0);
        refreshTimer.Start();
    }

    private void ApplyLabels()
    {
        HeaderLabel.Text = ListLabels.app;
        Label2.Text = ListLabels.apq;
        Label3.Text = ListLabels.apr;
        Label4.Text = ListLabels.aps;
        Label5.Text = ListLabels.apt;
        Label6.Text = ListLabels.apu;
        Label7.Text = ListLabels.apv;
        Label8.Text = ListLabels.apw;
        Label9.Text = ListLabels.apx;
        Label10.Text = ListLabels.apy;
        Label11.Text = ListLabels.apz;
        Label12.Text = ListLabels.aqa;
        Label13.Text = ListLabels.aqc;
        Label14.Text = ListLabels.aqd;
        Label15.Text = ListLabels.aqe;
        Label16.Text = ListLabels.aqf;
        Label17.Text = ListLabels.aqg;
        Label18.Text = ListLabels.aqh;
        Label19.Text = ListLabels.aqi;
    }

    private void OnUnloaded(object sender, RoutedEventArgs args)
    {
        refreshTimer.Stop();
        // Removing the hook and clearing the field lets a later Loaded add the hook again without
        // a duplicate.
        hwndSource?.RemoveHook(WndProc);
        hwndSource = null;
    }

    /// <summary>
    /// Always returns zero and never sets handled, so the window still processes every message
    /// itself.
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == 537)
        {
            int eventCode = wParam.ToInt32();
            if (eventCode == 32768)
            {
                ReloadAsync(1000);
            }
            else if (eventCode == 32772)
            {
                ReloadAsync(0);
            }
        }
        return IntPtr.Zero;
    }

    private async Task ReloadAsync(int delayMs)
    {
        // The delay comes before the isReloading check, so a delayed request can still be dropped
        // if another reload is running when it wakes.
        if (delayMs > 0)
        {
            await Task.Delay(delayMs);
        }
        if (isReloading)
        {
            return;
        }
        isReloading = true;
        try
        {
            string previousKey = ((SelectedItem != null) ? GetItemKey(SelectedItem) : null);
            List<MediaItem> items = await Task.Run(LoadAvailableItems);
            // If the control was unloaded during the load, the result is thrown away; the finally
            // block still clears the flag.
            if (!IsLoaded)
            {
                return;
            }
            // A selection made while the load ran takes priority over the key captured before it;
            // the earlier key applies only if nothing is selected now.
            string preferredKey = ((SelectedItem != null) ? GetItemKey(SelectedItem) : null) ?? previousKey;
            ItemListView.ItemsSource = items;
            ItemListView.Visibility = ((items.Count == 0) ? Visibility.Collapsed : Visibility.Visible);
            EmptyStatePanel.Visibility = ((items.Count == 0) ? Visibility.Visible : Visibility.Collapsed);
            // Selection is restored by key, not by object; if no new item has the key, the
            // selection becomes null and listeners get false.
            MediaItem selected = ((preferredKey == null) ? null : items.FirstOrDefault((MediaItem item) => GetItemKey(item).Equals(preferredKey, StringComparison.OrdinalIgnoreCase)));
            ItemListView.SelectedItem = selected;
            // Setting SelectedItem can also trigger OnSelectionChanged, so listeners may get the
            // same state twice.
            SelectionStateChanged?.Invoke(selected != null);
        }
        finally
        {
            isReloading = false;
        }
    }

    private static bool HaveSameKey(MediaItem first, MediaItem second)
    {
        return GetItemKey(first).Equals(GetItemKey(second), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The key comes from the first usable field: a positive disk index, then a non-blank device
    /// key, then a non-blank serial number, else DisplayName with DeviceId. Null metadata falls
    /// through to the serial number.
    /// </summary>
    private static string GetItemKey(MediaItem item)
    {
        ItemMetadata metadata = item.Source;
        // When metadata is null the lifted comparison gives false, so the method falls through to
        // the next field.
        if (metadata?.GetDiskIndex() > 0)
        {
            return $"{ResourceStrings.Get(-116909837)}{metadata.GetDiskIndex()}";
        }
        if (!string.IsNullOrWhiteSpace(metadata?.GetDeviceKey()))
        {
            return ResourceStrings.Get(-116909851) + metadata.GetDeviceKey();
        }
        if (!string.IsNullOrWhiteSpace(item.GetSerialNumber()))
        {
            return ResourceStrings.Get(-116909847) + item.GetSerialNumber();
        }
        return ResourceStrings.Get(-116909805) + item.DisplayName + ResourceStrings.Get(-116909817) + item.DeviceId;
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        SelectionStateChanged?.Invoke(ItemListView.SelectedItem is MediaItem);
    }

    private void OnTimerTick(object sender, EventArgs args)
    {
        // Not awaited; if a reload is still running, this tick has no effect.
        ReloadAsync(0);
    }

    /// <summary>
    /// This runs on a worker thread. It drops any candidate whose DeviceId matches an excluded
    /// item, ignoring case.
    /// </summary>
    private List<MediaItem> LoadAvailableItems()
    {
        // Each candidate is checked against every excluded item, so the cost grows with the size
        // of both lists.
        return (from candidate in PageCatalog.GetItems()
                where !excludedItems.Any((MediaItem excluded) => excluded.DeviceId.Equals(candidate.DeviceId, StringComparison.OrdinalIgnoreCase))
                select candidate).ToList();
    }
}
