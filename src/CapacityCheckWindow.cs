using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace App.Media;

/// <summary>
/// Step 3: a quick write and read back of the first chunk on the drive's volume. Its result
/// becomes the current session of the SetupWindow.
/// </summary>
public sealed partial class CapacityCheckWindow : UserControl
{
    private readonly MediaItem item;
    private readonly CheckService engine = new CheckService();
    private CancellationTokenSource cancellation;

    public event Action<bool> RunStateChanged;

    public event Action Succeeded;

    public event Action Skipped;

    public event Action RetryConfirmed;

    public event Action RetryDeclined;

    public CapacityCheckWindow(MediaItem item)
    {
        this.item = item;
        InitializeComponent();
        NameText.Text = item.DisplayName;
        PathText.Text = item.GetPath();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs args)
    {
        // Without a disk or a volume there is nothing to write to.
        if (item.Source == null || string.IsNullOrEmpty(item.GetPath()))
        {
            Skipped?.Invoke();
            return;
        }

        cancellation = new CancellationTokenSource();
        RunStateChanged?.Invoke(true);
        RunProgress.IsIndeterminate = true;

        TransferRequest request = new TransferRequest
        {
            Source = item.Source,
            ChunkSize = TransferRequest.DefaultChunkSize
        };
        request.SetFlag(RequestFlag.Quick);
        request.SetVerify(true);
        request.SetFolder(item.GetPath());

        CheckResult result;
        try
        {
            result = await engine.RunAsync(request, null, cancellation.Token);
        }
        catch (OperationCanceledException)
        {
            // Only Unloaded cancels, and then the page is gone.
            return;
        }
        catch (Exception ex)
        {
            result = new CheckResult();
            result.SetPassed(false);
            result.SetErrorMessage(ex.Message);
            // As on the transfer page, only an IOException carries its Win32 error as the code.
            result.SetErrorCode(ex is System.IO.IOException ? ex.HResult & 0xFFFF : 0);
        }

        RunProgress.IsIndeterminate = false;
        Window window = Window.GetWindow(this);
        (window as SetupWindow)?.SetCurrentSession(result);
        RunStateChanged?.Invoke(false);

        if (result.IsPassed())
        {
            Succeeded?.Invoke();
            return;
        }

        // Next shows the result page, and any other way of closing returns to the media list.
        MessageDialog2 dialog = new MessageDialog2("容量チェックに失敗しました", result.GetErrorMessage()) { Owner = window };
        if (dialog.ShowDialog() == true)
        {
            RetryConfirmed?.Invoke();
        }
        else
        {
            RetryDeclined?.Invoke();
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs args)
    {
        cancellation?.Cancel();
        engine.Dispose();
    }
}
