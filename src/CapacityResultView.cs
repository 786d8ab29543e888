/*
 * Shows the result of a storage medium's capacity check as a WPF control, with media details, a
 * coloured status badge, an animated ring gauge of the failed share and text figures, and can save
 * the same findings as a plain-text report. Media details come from the MediaItem at construction.
 * Once Loaded, the control fills its labels and reads the current and previous sessions from the
 * hosting SetupWindow to pick one of three views: not tested, a result without metrics, or a
 * result with metrics. The gauge is animated by a DispatcherTimer that redraws GaugeCanvas on each
 * tick with ring and arc shapes. failedCount and totalCount hold the chunk counts between
 * ShowResult or ShowNotTested and the space text, and BuildReport recomputes its figures from the
 * window each time a report is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace App.Media;

/// <summary>
/// CapacityResultView.xaml 的互動邏輯
/// </summary>
public sealed partial class CapacityResultView : UserControl
{
    /// <summary>
    /// The medium whose details and capacity are shown and reported. Its Source, when present,
    /// supplies the byte size that is preferred over the previous session's size.
    /// </summary>
    private readonly MediaItem item;
    /// <summary>
    /// When true, RefreshResult ignores any previous session and shows the result without metrics,
    /// even if that session has counts.
    /// </summary>
    private readonly bool skipPhysicalCheck;
    /// <summary>
    /// Holds at most one running gauge animation. AnimateGauge stops the old timer before replacing
    /// it, so two timers never draw on the canvas at the same time.
    /// </summary>
    private DispatcherTimer? animationTimer;
    /// <summary>
    /// Chunk counts from the last result with metrics. Null means the space texts show only
    /// percentages. They are set before AnimateGauge runs because its text update reads them.
    /// </summary>
    private int? failedCount;
    private ulong? totalCount;

    /// <summary>
    /// InitializeComponent must run before ShowMediaDetails, which writes to named elements. Work
    /// that needs the hosting window waits for Loaded, because Window.GetWindow returns null until
    /// the control is in a window. Loaded can fire again if the control is added again, and both
    /// steps then run again.
    /// </summary>
    public CapacityResultView(MediaItem item, bool skipPhysicalCheck = false)
    {
        this.item = item;
        this.skipPhysicalCheck = skipPhysicalCheck;
        InitializeComponent();
        ShowMediaDetails();
        Loaded += (_, _) =>
        {
            ApplyLocalizedText();
            RefreshResult();
        };
    }

    /// <summary>
    /// Copies the UiText strings into the fixed labels and buttons, and also sets CloseButton.Tag.
    /// RefreshResult runs right after this and always rewrites ProgressDetailText.Text, so the
    /// value set here does not stay on screen.
    /// </summary>
    private void ApplyLocalizedText()
    {
        TotalTitle.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.TotalTitle;
        AvailableTitle.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.AvailableTitle;
        CapacityLabel.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.CapacityLabel;
        UsageLabel.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.UsageLabel;
        ModelLabel.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.ModelLabel;
        SerialLabel.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.SerialLabel;
        DateLabel.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.DateLabel;
        StartLabel.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.StartLabel;
        ElapsedLabel.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.ElapsedLabel;
        ResultLabel.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.ResultLabel;
        NoteLabel.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.NoteLabel;
        FooterText.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.FooterText;
        ProgressDetailText.Text = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.ProgressDetailText;
        SaveButton.Content = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.SaveButton;
        CopyButton.Content = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.CopyButton;
        CloseButton.Content = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.CloseButton;
        CloseButton.Tag = FakeCapacityRWChecker.WpfMock.UIStrings.UiText.CloseButtonTag;
    }

    /// <summary>
    /// Picks the view from the two sessions on the hosting SetupWindow. With no window or no
    /// current session it shows the not-tested view. If the current session failed, or there is no
    /// usable previous session, it shows a result without metrics. Otherwise it derives the failed
    /// ratio, the remaining bytes and the messages from the previous session.
    /// </summary>
    private void RefreshResult()
    {
        if (Window.GetWindow(this) is not SetupWindow setupWindow || setupWindow.CurrentSession == null)
        {
            ShowNotTested();
            return;
        }

        var usb = setupWindow.CurrentSession;
        var phy = setupWindow.PreviousSession;
        // The size falls back from the item's source to the previous session, then to 0. It is
        // used only by the two early exits.
        var totalSpaceFromController = item.Source?.GetTotalBytes() ?? phy?.GetTotalBytes() ?? 0UL;

        if (!usb.IsPassed())
        {
            // A failed current session ends here with no metrics. The session's own error message
            // is shown when it is not blank, and a fixed text is shown otherwise.
            ShowResult(false, 0d, null, totalSpaceFromController, 0, 0UL, ResourceStrings.Get(-116905369), string.IsNullOrWhiteSpace(usb.GetErrorMessage()) ? ResourceStrings.Get(-116905342) : usb.GetErrorMessage(), false);
            return;
        }

        if (phy == null || skipPhysicalCheck)
        {
            // No gauge figures exist here, so remainingBytes is null and the progress text falls
            // back to its placeholder.
            ShowResult(false, 0d, null, totalSpaceFromController, 0, 0UL, ResourceStrings.Get(-116905259), ResourceStrings.Get(-116905224), false);
            return;
        }

        var totalChunks = phy.GetTotalCount();
        var failedChunks = phy.GetFailedCount();
        // This is the failed count divided by the total count, capped at 1. A zero total gives 0.
        // Example: 25 failed of 1000 gives 0.025.
        var failedRatio = totalChunks > 0 ? Math.Min(1d, failedChunks / (double)totalChunks) : 0d;
        // phy is known to be non-null here, so the size comes from the source or from the previous
        // session without a zero fallback.
        var spaceBase = item.Source?.GetTotalBytes() ?? phy.GetTotalBytes();
        // The healthy share is kept at 0 or above and then rounded to whole bytes. Example:
        // 1,000,000 bytes with a ratio of 0.025 gives 975,000.
        var remainingBytes = (ulong)Math.Round(spaceBase * Math.Max(0d, 1d - failedRatio));
        var hasFailures = failedChunks > 0;
        // Damage means at least 1% failed. Example: 5 of 1000 (0.005) counts as failures without
        // damage, and 25 of 1000 (0.025) counts as damage.
        var hasDamage = failedRatio >= 0.01d;
        // This is true when nothing failed and either the file list covers every counted item or
        // the second phase passed.
        var fullRunPassed = (!hasFailures && phy.GetTotalCount() > 0 && (ulong)phy.GetFiles().Count >= phy.GetTotalCount()) || (phy.IsPassed() && !hasFailures);
        // The early return has already checked usb.IsPassed, so this equals fullRunPassed.
        var isClean = usb.IsPassed() && fullRunPassed;
        // Damage is checked before the plain failure case, so the damage message wins whenever
        // both apply.
        string msg = hasDamage ? ResourceStrings.Get(-116905183) : !hasFailures ? ResourceStrings.Get(-116905037) : ResourceStrings.Get(-116904989);
        // A damaged result describes the total and remaining sizes. A result with failures but no
        // damage gives the failed chunk count and its share through FormatRatio.
        string detail = hasDamage ? ResourceStrings.Get(-116905098) + FormatBytes(spaceBase) + ResourceStrings.Get(-116905113) + FormatBytes(remainingBytes) + ResourceStrings.Get(-116905076) : !hasFailures ? ResourceStrings.Get(-116905020) : ResourceStrings.Get(-116905936) + failedChunks.ToString(ResourceStrings.Get(-116905949)) + ResourceStrings.Get(-116905900) + FormatRatio(failedRatio) + ResourceStrings.Get(-116905076);
        // A clean result replaces both the title and the detail with fixed texts, and the message
        // and detail built above are then unused.
        ShowResult(isClean, failedRatio, remainingBytes, spaceBase, failedChunks, totalChunks, isClean ? ResourceStrings.Get(-116905863) : msg, isClean ? ResourceStrings.Get(-116905840) : detail, true);
        ErrorBanner.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Fills the name, path, size and thumbnail from the item only, so it needs no window. A
    /// non-empty IconUri must parse as an absolute URI, or the Uri constructor throws.
    /// </summary>
    private void ShowMediaDetails()
    {
        ThumbnailImage.Source = !string.IsNullOrEmpty(item.IconUri) ? new BitmapImage(new Uri(item.IconUri, UriKind.Absolute)) : null;
        NameText.Text = string.IsNullOrWhiteSpace(item.DisplayName) ? ResourceStrings.Get(-116914023) : item.DisplayName;
        PathText.Text = string.IsNullOrWhiteSpace(item.GetPath()) ? ResourceStrings.Get(-116909647) : item.GetPath();
        // The size text prefers the source's byte count when it is non-zero, then the item's
        // CapacityText, and then a fallback text.
        SizeText.Text = item.Source != null && item.Source.GetTotalBytes() != 0 ? FormatBytes(item.Source.GetTotalBytes()) : string.IsNullOrWhiteSpace(item.CapacityText) ? ResourceStrings.Get(-116914023) : item.CapacityText;
    }

    /// <summary>
    /// Resets the view for when there is no session. The counts are cleared before AnimateGauge
    /// runs, so its text update shows percentages only. With ratio 0, DrawGauge draws one whole
    /// ring in the colour passed here.
    /// </summary>
    private void ShowNotTested()
    {
        ErrorBanner.Visibility = Visibility.Collapsed;
        BadgeBorder.BorderBrush = ParseBrush(ResourceStrings.Get(-116908419));
        BadgeBorder.Background = ParseBrush(ResourceStrings.Get(-116908455));
        LogoImage.Source = LoadIcon(ResourceStrings.Get(-116905793));
        StatusText.Text = ResourceStrings.Get(-116905810);
        StatusText.Foreground = ParseBrush(ResourceStrings.Get(-116908416));
        DetailText.Text = ResourceStrings.Get(-116905785);
        failedCount = null;
        totalCount = null;
        AnimateGauge(0d, ParseBrush(ResourceStrings.Get(-116908416)));
        ProgressValueText.Text = ResourceStrings.Get(-116909647);
        ProgressValueText.Foreground = ParseBrush(ResourceStrings.Get(-116908416));
        ProgressDetailText.Text = ResourceStrings.Get(-116905712);
        ProgressDetailText.Foreground = ParseBrush(ResourceStrings.Get(-116908416));
    }

    /// <summary>
    /// Applies a verdict to the badge, the texts and the gauge. hasMetrics chooses between the
    /// animated gauge with space figures and a static ring with fixed texts. remainingBytes chooses
    /// between the size figures and a placeholder.
    /// </summary>
    private void ShowResult(bool isClean, double failedRatio, ulong? remainingBytes, ulong totalBytes, int failedChunks, ulong totalChunks, string statusTitle, string explanation, bool hasMetrics)
    {
        var healthyRatio = Math.Max(0d, 1d - failedRatio);
        BadgeBorder.BorderBrush = ParseBrush(isClean ? ResourceStrings.Get(-116905725) : ResourceStrings.Get(-116909649));
        BadgeBorder.Background = ParseBrush(isClean ? ResourceStrings.Get(-116908215) : ResourceStrings.Get(-116909639));
        LogoImage.Source = LoadIcon(isClean ? ResourceStrings.Get(-116905695) : ResourceStrings.Get(-116905679));
        StatusText.Text = statusTitle;
        StatusText.Foreground = ParseBrush(isClean ? ResourceStrings.Get(-116908100) : ResourceStrings.Get(-116909649));
        DetailText.Text = explanation;

        if (hasMetrics)
        {
            // Counts are kept only when totalChunks is positive. Otherwise UpdateSpaceText falls
            // back to percentages.
            failedCount = totalChunks > 0 ? failedChunks : null;
            totalCount = totalChunks > 0 ? totalChunks : null;
            AnimateGauge(failedRatio, ParseBrush(isClean ? ResourceStrings.Get(-116908100) : ResourceStrings.Get(-116909649)));
            // AnimateGauge already wrote the same text through the one-argument overload. Here the
            // same values are passed explicitly.
            UpdateSpaceText(failedRatio, failedCount, totalCount);
            FreeSpaceText.Foreground = ParseBrush(ResourceStrings.Get(-116906363));
            UsedSpaceText.Foreground = ParseBrush(ResourceStrings.Get(-116906363));
            TotalTitle.Foreground = ParseBrush(ResourceStrings.Get(-116905645));
            AvailableTitle.Foreground = ParseBrush(ResourceStrings.Get(-116905645));
        }
        else
        {
            failedCount = null;
            totalCount = null;
            // Stops any running animation first, so a pending tick cannot redraw the gauge over
            // the static ring drawn next.
            animationTimer?.Stop();
            GaugeCanvas.Children.Clear();
            DrawRing(80d, 80d, 72d, 44d, Color.FromRgb(187, 187, 187));
            TotalTitle.Foreground = ParseBrush(ResourceStrings.Get(-116906363));
            StateText.Text = ResourceStrings.Get(-116909647);
            StateText.Foreground = ParseBrush(ResourceStrings.Get(-116906363));
            FreeSpaceText.Text = ResourceStrings.Get(-116905663);
            UsedSpaceText.Text = ResourceStrings.Get(-116905608);
            FreeSpaceText.Foreground = ParseBrush(ResourceStrings.Get(-116906363));
            UsedSpaceText.Foreground = ParseBrush(ResourceStrings.Get(-116906363));
            AvailableTitle.Foreground = ParseBrush(ResourceStrings.Get(-116906363));
        }

        // Only RefreshResult's metrics path passes a value here. A clean result shows the full
        // size, and any other result shows what remains.
        if (remainingBytes.HasValue)
        {
            ProgressValueText.Text = isClean ? FormatBytes(totalBytes) : FormatBytes(remainingBytes.Value);
            // The percent is rounded to a whole number. With failedRatio 0.025, healthyRatio is
            // 0.975 and the text shows 98.
            ProgressDetailText.Text = isClean ? ResourceStrings.Get(-116905554) : ResourceStrings.Get(-116905577) + FormatBytes(totalBytes) + ResourceStrings.Get(-116905600) + Math.Round(healthyRatio * 100d) + ResourceStrings.Get(-116905545);
        }
        else
        {
            // Without a remaining size, both progress texts take fixed placeholders.
            ProgressValueText.Text = ResourceStrings.Get(-116909647);
            ProgressDetailText.Text = ResourceStrings.Get(-116905523);
        }

        // Both foregrounds follow the verdict only when metrics are shown, and otherwise take one
        // neutral brush.
        ProgressValueText.Foreground = hasMetrics ? ParseBrush(isClean ? ResourceStrings.Get(-116908100) : ResourceStrings.Get(-116909649)) : ParseBrush(ResourceStrings.Get(-116906363));
        ProgressDetailText.Foreground = hasMetrics ? ParseBrush(isClean ? ResourceStrings.Get(-116905645) : ResourceStrings.Get(-116909649)) : ParseBrush(ResourceStrings.Get(-116906363));
    }

    /// <summary>
    /// durationMs is used both as the tick interval in milliseconds and as the tick count, so the
    /// animation takes 10 ticks of 10 ms. Each tick applies a cubic ease-out to the share drawn.
    /// Example: at step 5, t is 0.5 and eased is 1 - 0.5³ = 0.875. At step 10, eased reaches 1 and
    /// the full ratio is drawn.
    /// </summary>
    private void AnimateGauge(double ratio, SolidColorBrush runningBarColor)
    {
        animationTimer?.Stop();
        var durationMs = 10d;
        var step = 0;
        animationTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(durationMs) };
        animationTimer.Tick += (_, _) =>
        {
            step++;
            var t = step / durationMs;
            var eased = 1d - Math.Pow(1d - t, 3d);
            // Only the colour of the brush is passed on. DrawGauge uses it only for the whole ring
            // drawn near a zero ratio.
            DrawGauge(ratio * eased, runningBarColor.Color);
            if (step >= durationMs)
            {
                animationTimer.Stop();
            }
        };
        // The text is set once to the final ratio before the first tick, so the figures appear at
        // once while the ring is still growing.
        UpdateSpaceText(ratio);
        animationTimer.Start();
    }

    /// <summary>
    /// Clears the canvas first because every animation tick draws a complete new gauge. Red marks
    /// the failed share clockwise from the top, and green marks the rest.
    /// </summary>
    private void DrawGauge(double ratio, Color zeroColor)
    {
        GaugeCanvas.Children.Clear();
        // Near 0 or 1 a whole ring is drawn instead of arcs. An arc whose start and end points
        // coincide draws nothing in WPF, so a 0° to 360° arc would vanish. Near 0 the ring takes
        // the caller's colour, so an untested drive gets a grey ring and not a healthy one.
        if (ratio <= 0.0001d)
        {
            DrawRing(80d, 80d, 72d, 44d, zeroColor);
            return;
        }

        if (ratio >= 0.9999d)
        {
            DrawRing(80d, 80d, 72d, 44d, Color.FromRgb(230, 0, 0));
            return;
        }

        // Example: ratio 0.25 gives 90°, so red runs from 12 to 3 o'clock and green covers the
        // remaining 270°.
        var failedAngle = ratio * 360d;
        DrawArc(80d, 80d, 72d, 44d, 0d, failedAngle, Color.FromRgb(230, 0, 0));
        DrawArc(80d, 80d, 72d, 44d, failedAngle, 360d, Color.FromRgb(10, 138, 34));
    }

    /// <summary>
    /// Excluding the inner circle from the outer one leaves a filled band between the two radii. It
    /// is used for the whole-ring cases and the static grey ring.
    /// </summary>
    private void DrawRing(double centerX, double centerY, double outerRadius, double innerRadius, Color color)
    {
        var outer = new EllipseGeometry(new Point(centerX, centerY), outerRadius, outerRadius);
        var inner = new EllipseGeometry(new Point(centerX, centerY), innerRadius, innerRadius);
        GaugeCanvas.Children.Add(new System.Windows.Shapes.Path
        {
            Data = new CombinedGeometry(GeometryCombineMode.Exclude, outer, inner),
            Fill = new SolidColorBrush(color)
        });
    }

    /// <summary>
    /// Angles are in degrees clockwise from 12 o'clock. Subtracting 90° shifts zero from the +x
    /// direction to the top, and screen y grows downward, so rising angles run clockwise. Example:
    /// 0° gives the outer point (80, 8) for the shared centre and radius 72.
    /// </summary>
    private void DrawArc(double centerX, double centerY, double outerRadius, double innerRadius, double startAngleDegrees, double endAngleDegrees, Color color)
    {
        var start = (startAngleDegrees - 90d) * Math.PI / 180d;
        var end = (endAngleDegrees - 90d) * Math.PI / 180d;
        // ArcSegment can join two points by a short or a long arc, and this flag picks the long
        // one when the sweep passes 180°, as with the 270° green arc in the 90° example.
        var isLargeArc = endAngleDegrees - startAngleDegrees > 180d;
        var startOuter = new Point(centerX + outerRadius * Math.Cos(start), centerY + outerRadius * Math.Sin(start));
        var endOuter = new Point(centerX + outerRadius * Math.Cos(end), centerY + outerRadius * Math.Sin(end));
        var startInner = new Point(centerX + innerRadius * Math.Cos(start), centerY + innerRadius * Math.Sin(start));
        var endInner = new Point(centerX + innerRadius * Math.Cos(end), centerY + innerRadius * Math.Sin(end));
        // The outline runs clockwise along the outer arc, straight in to the inner end, and
        // counterclockwise back along the inner arc. IsClosed adds the last edge back to
        // startOuter. The white stroke separates adjacent segments.
        var figure = new PathFigure { StartPoint = startOuter, IsClosed = true };
        figure.Segments.Add(new ArcSegment(endOuter, new Size(outerRadius, outerRadius), 0d, isLargeArc, SweepDirection.Clockwise, true));
        figure.Segments.Add(new LineSegment(endInner, true));
        figure.Segments.Add(new ArcSegment(startInner, new Size(innerRadius, innerRadius), 0d, isLargeArc, SweepDirection.Counterclockwise, true));
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        GaugeCanvas.Children.Add(new System.Windows.Shapes.Path
        {
            Data = geometry,
            Fill = new SolidColorBrush(color),
            Stroke = Brushes.White,
            StrokeThickness = 2d
        });
    }

    /// <summary>
    /// Uses the counts stored in the fields, so callers must update those before calling it.
    /// </summary>
    private void UpdateSpaceText(double currentRatio)
    {
        UpdateSpaceText(currentRatio, failedCount, totalCount);
    }

    /// <summary>
    /// Writes the free and used texts. Chunk counts are shown only when both counts are known, and
    /// percentages otherwise. Example: total 1000, failed 25 and ratio 0.025 give 975 passed,
    /// health 97.5 and a used share of 2.5 from FormatRatio.
    /// </summary>
    private void UpdateSpaceText(double ratio, int? failedChunks, ulong? totalChunks)
    {
        var healthPercent = Math.Round((1d - ratio) * 100d, 1);
        var damagePercent = Math.Round(ratio * 100d, 1);
        ulong passedChunks = 0UL;
        if (totalChunks.HasValue && failedChunks.HasValue)
        {
            // A negative failed count is treated as 0, and a failed count at or above the total
            // gives 0 passed, so the unsigned subtraction cannot wrap.
            var safeFailedChunks = (ulong)Math.Max(0, failedChunks.Value);
            passedChunks = totalChunks.Value > safeFailedChunks
                ? totalChunks.Value - safeFailedChunks
                : 0UL;
        }

        FreeSpaceText.Text = ResourceStrings.Get(-116905490) + (totalChunks.HasValue && failedChunks.HasValue ? passedChunks.ToString(ResourceStrings.Get(-116905949)) + ResourceStrings.Get(-116904421) + FormatPercent(healthPercent) + ResourceStrings.Get(-116904434) : FormatPercent(healthPercent));
        UsedSpaceText.Text = ResourceStrings.Get(-116904393) + (totalChunks.HasValue && failedChunks.HasValue ? failedChunks.Value.ToString(ResourceStrings.Get(-116905949)) + ResourceStrings.Get(-116904421) + FormatRatio(ratio) + ResourceStrings.Get(-116904434) : FormatPercent(damagePercent));
    }

    /// <summary>
    /// Values within 0.05 of a whole number are printed as that whole number with one format.
    /// Others use a second format. Example: 100.0 takes the first branch, and 97.5 (0.5 away from
    /// 98) takes the second.
    /// </summary>
    private static string FormatPercent(double value)
    {
        return Math.Abs(value - Math.Round(value)) < 0.05d ? Math.Round(value).ToString(ResourceStrings.Get(-116904362)) + ResourceStrings.Get(-116907107) : value.ToString(ResourceStrings.Get(-116904404)) + ResourceStrings.Get(-116907107);
    }

    /// <summary>
    /// A zero or negative ratio and a share below 0.1% each return fixed texts, so tiny failures
    /// are not shown as 0. Example: 0.0005 is 0.05% and takes the fixed text. 0.025 is rounded to
    /// 2.5 and passed to FormatPercent.
    /// </summary>
    private static string FormatRatio(double ratio)
    {
        if (ratio <= 0d)
        {
            return ResourceStrings.Get(-116908581);
        }

        var percent = ratio * 100d;
        return percent < 0.1d ? ResourceStrings.Get(-116904354) : FormatPercent(Math.Round(percent, 1));
    }

    /// <summary>
    /// Both the view and the report format sizes through this one helper.
    /// </summary>
    private static string FormatBytes(ulong bytes)
    {
        return ByteFormatter.Format(bytes);
    }

    /// <summary>
    /// The report is built before the dialog opens, so it reflects the state at the click.
    /// </summary>
    private void SaveButton_Click(object sender, RoutedEventArgs args)
    {
        var content = BuildReport();
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = ResourceStrings.Get(-116904317),
            FileName = ResourceStrings.Get(-116904375) + DateTime.Now.ToString(ResourceStrings.Get(-116904350)) + ResourceStrings.Get(-116904296),
            DefaultExt = ResourceStrings.Get(-116904296),
            Filter = ResourceStrings.Get(-116904260),
        };
        var dialogResult = saveFileDialog.ShowDialog();
        // ShowDialog returns null or false when the dialog is cancelled. Either way nothing is
        // written.
        if (!dialogResult.GetValueOrDefault())
        {
            return;
        }

        try
        {
            // UTF8Encoding(false) writes UTF-8 with no byte order mark.
            System.IO.File.WriteAllText(saveFileDialog.FileName, content, new System.Text.UTF8Encoding(false));
            System.Windows.MessageBox.Show(ResourceStrings.Get(-116904171), ResourceStrings.Get(-116904184), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            // Write failures are reported in an error box with the exception message, and nothing
            // is thrown further.
            System.Windows.MessageBox.Show(ResourceStrings.Get(-116904129) + ex.Message, ResourceStrings.Get(-116909945), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// This handler itself only passes a fixed looked-up target to OpenLink, and there is no
    /// clipboard call here.
    /// </summary>
    private void CopyButton_Click(object sender, RoutedEventArgs args)
    {
        OpenLink(ResourceStrings.Get(-116904100));
    }

    /// <summary>
    /// This handler itself only passes a fixed looked-up target to OpenLink, and nothing here
    /// closes the control.
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs args)
    {
        OpenLink(ResourceStrings.Get(-116904089));
    }

    private static void OpenLink(string target)
    {
        Launcher.Open(target);
    }

    /// <summary>
    /// Rebuilds the verdict from the window on each call and does not read the fields or the
    /// displayed text. Each source may be null. The report has a verdict, media details, sizes, a
    /// section for each session, an optional last scan result, the timing and a signature.
    /// </summary>
    private string BuildReport()
    {
        SetupWindow? setupWindow = Window.GetWindow(this) as SetupWindow;
        CheckResult? usb = setupWindow?.CurrentSession;
        CheckResult? phy = setupWindow?.PreviousSession;
        ulong totalSpaceFromController = item.Source?.GetTotalBytes() ?? 0UL;
        ulong totalChunks = phy?.GetTotalCount() ?? 0UL;
        int failedChunks = phy?.GetFailedCount() ?? 0;
        // As in RefreshResult, a zero total count gives ratio 0. Unlike there, the byte size does
        // not fall back to the previous session.
        double failedRatio = totalChunks > 0 ? Math.Min(1d, failedChunks / (double)totalChunks) : 0d;
        ulong remainingBytes = (ulong)Math.Round(totalSpaceFromController * Math.Max(0d, 1d - failedRatio));
        // Unlike RefreshResult, this check needs a previous session, so a missing one makes the
        // verdict not clean.
        bool fullRunPassed = phy != null
            && ((failedChunks == 0 && phy.GetTotalCount() > 0 && (ulong)phy.GetFiles().Count >= phy.GetTotalCount())
                || (phy.IsPassed() && failedChunks == 0));
        bool isClean = (usb?.IsPassed() ?? false) && fullRunPassed;
        // This sums the elapsed time of both sessions. startTime is now minus that sum.
        TimeSpan totalElapsed = (usb?.GetElapsed() ?? TimeSpan.Zero) + (phy?.GetElapsed() ?? TimeSpan.Zero);
        DateTime startTime = DateTime.Now - totalElapsed;
        // The signature combines the derived start time with the vendor, or with a fallback name
        // when the vendor is blank.
        string signature = BuildSignature(startTime, item.GetVendor());

        var sb = new System.Text.StringBuilder(ResourceStrings.Get(-116904064));
        sb.AppendLine();
        sb.AppendLine();
        sb.AppendLine(ResourceStrings.Get(-116904032));
        sb.AppendLine(ResourceStrings.Get(-116903977) + (isClean ? ResourceStrings.Get(-116903991) : ResourceStrings.Get(-116903994)));
        sb.AppendLine();
        sb.AppendLine(ResourceStrings.Get(-116903940));
        sb.AppendLine(ResourceStrings.Get(-116903957) + item.MediaSubType);
        sb.AppendLine(ResourceStrings.Get(-116904948) + (string.IsNullOrWhiteSpace(item.DisplayName) ? ResourceStrings.Get(-116914023) : item.DisplayName));
        // Path, model, serial and vendor lines are left out when blank.
        if (!string.IsNullOrWhiteSpace(item.GetPath()))
        {
            sb.AppendLine(ResourceStrings.Get(-116904903) + item.GetPath());
        }

        sb.AppendLine();
        if (!string.IsNullOrWhiteSpace(item.GetModel()))
        {
            sb.AppendLine(ResourceStrings.Get(-116904876) + item.GetModel());
        }

        if (!string.IsNullOrWhiteSpace(item.GetSerialNumber()))
        {
            sb.AppendLine(ResourceStrings.Get(-116904891) + item.GetSerialNumber());
        }

        if (!string.IsNullOrWhiteSpace(item.GetVendor()))
        {
            sb.AppendLine(ResourceStrings.Get(-116904841) + item.GetVendor());
        }

        sb.AppendLine();
        // The total falls back to the item's CapacityText when no source byte count exists.
        sb.AppendLine(ResourceStrings.Get(-116904837) + (totalSpaceFromController > 0 ? FormatBytes(totalSpaceFromController) : item.CapacityText));
        // The remaining size is printed only when there is a previous session and the value is
        // positive, and a placeholder is printed otherwise.
        sb.AppendLine(ResourceStrings.Get(-116904810) + (remainingBytes > 0 && phy != null ? FormatBytes(remainingBytes) : ResourceStrings.Get(-116906202)));
        sb.AppendLine();
        sb.AppendLine(ResourceStrings.Get(-116904831));
        if (usb == null)
        {
            sb.AppendLine(ResourceStrings.Get(-116904774));
        }
        else if (usb.IsPassed())
        {
            sb.AppendLine(ResourceStrings.Get(-116904745));
            sb.AppendLine(ResourceStrings.Get(-116904766) + usb.GetTotalCount().ToString(ResourceStrings.Get(-116905949)) + ResourceStrings.Get(-116904711));
        }
        else
        {
            sb.AppendLine(ResourceStrings.Get(-116904734));
            // Failed entries are counted from the file list when it has any. Otherwise the
            // session's error count is used.
            var visibleCount = usb.GetFiles().Count > 0 ? (ulong)usb.GetFiles().Count(file => file.IsFailed()) : usb.GetErrorCount();
            sb.AppendLine(ResourceStrings.Get(-116904766) + visibleCount.ToString(ResourceStrings.Get(-116905949)) + ResourceStrings.Get(-116904675) + usb.GetTotalCount().ToString(ResourceStrings.Get(-116905949)) + ResourceStrings.Get(-116904711));

            // The mapped description and the raw message are each added only when not blank.
            string quickErrorText = DescribeError(usb.GetErrorMessage(), usb.GetErrorCode());
            if (!string.IsNullOrEmpty(quickErrorText))
            {
                sb.AppendLine(ResourceStrings.Get(-116904692) + quickErrorText);
            }

            if (!string.IsNullOrWhiteSpace(usb.GetErrorMessage()))
            {
                sb.AppendLine(ResourceStrings.Get(-116904645) + usb.GetErrorMessage());
            }
        }

        sb.AppendLine();
        sb.AppendLine(ResourceStrings.Get(-116904624));
        // A failed current session takes precedence over a missing previous one, and both cases
        // print the same four follow-up lines under a different heading.
        if (usb != null && !usb.IsPassed())
        {
            sb.AppendLine(ResourceStrings.Get(-116904631));
            sb.AppendLine(ResourceStrings.Get(-116904602));
            sb.AppendLine(ResourceStrings.Get(-116904545));
            sb.AppendLine(ResourceStrings.Get(-116904526));
            sb.AppendLine(ResourceStrings.Get(-116904491));
        }
        else if (phy == null)
        {
            sb.AppendLine(ResourceStrings.Get(-116904512));
            sb.AppendLine(ResourceStrings.Get(-116904602));
            sb.AppendLine(ResourceStrings.Get(-116904545));
            sb.AppendLine(ResourceStrings.Get(-116904526));
            sb.AppendLine(ResourceStrings.Get(-116904491));
        }
        else
        {
            sb.AppendLine(ResourceStrings.Get(-116903977) + (fullRunPassed ? ResourceStrings.Get(-116903991) : ResourceStrings.Get(-116903994)));
            sb.AppendLine(ResourceStrings.Get(-116904766) + phy.GetTotalCount().ToString(ResourceStrings.Get(-116905949)) + ResourceStrings.Get(-116904711));
            // Passed chunks are the total minus the failed count, or 0 when the total is 0.
            ulong passedChunks = totalChunks > 0 ? totalChunks - (ulong)failedChunks : 0UL;
            sb.AppendLine(ResourceStrings.Get(-116904461) + (totalChunks > 0 ? passedChunks.ToString(ResourceStrings.Get(-116905949)) + ResourceStrings.Get(-116904421) + FormatPercent((1d - failedRatio) * 100d) + ResourceStrings.Get(-116904434) : ResourceStrings.Get(-116906202)));
            sb.AppendLine(ResourceStrings.Get(-116903404) + (totalChunks > 0 ? failedChunks.ToString(ResourceStrings.Get(-116905949)) + ResourceStrings.Get(-116904421) + FormatRatio(failedRatio) + ResourceStrings.Get(-116904434) : ResourceStrings.Get(-116906202)));

            sb.AppendLine(ResourceStrings.Get(-116903411) + FormatRatio(failedRatio));
            // For a failed run, the session-level description is preferred, and the raw message
            // follows it. Without one, the first failed file's message is mapped with
            // DescribeFileError.
            if (!fullRunPassed)
            {
                string fullErrorText = DescribeError(phy.GetErrorMessage(), phy.GetErrorCode());
                if (!string.IsNullOrEmpty(fullErrorText))
                {
                    sb.AppendLine(ResourceStrings.Get(-116904692) + fullErrorText);
                    sb.AppendLine(ResourceStrings.Get(-116904645) + phy.GetErrorMessage());
                }
                else
                {
                    var firstFailed = phy.GetFiles().FirstOrDefault(file => file.IsFailed());
                    if (firstFailed != null)
                    {
                        string fileErrorText = DescribeFileError(firstFailed.GetErrorMessage());
                        if (!string.IsNullOrEmpty(fileErrorText))
                        {
                            sb.AppendLine(ResourceStrings.Get(-116904692) + fileErrorText);
                        }

                        if (!string.IsNullOrWhiteSpace(firstFailed.GetErrorMessage()))
                        {
                            sb.AppendLine(ResourceStrings.Get(-116904645) + firstFailed.GetErrorMessage());
                        }
                    }
                }
            }
        }

        sb.AppendLine();
        // The last scan section appears only when the window has a LastResult. Its error and
        // details lines are printed only on failure.
        ScanResult? lastResult = setupWindow?.LastResult;
        if (lastResult != null)
        {
            sb.AppendLine(ResourceStrings.Get(-116903362));
            sb.AppendLine(ResourceStrings.Get(-116903977) + (lastResult.IsPassed() ? ResourceStrings.Get(-116903991) : ResourceStrings.Get(-116903994)));
            if (!lastResult.IsPassed())
            {
                if (!string.IsNullOrWhiteSpace(lastResult.GetErrorMessage()))
                {
                    sb.AppendLine(ResourceStrings.Get(-116904692) + lastResult.GetErrorMessage());
                }

                if (!string.IsNullOrWhiteSpace(lastResult.GetDetails()))
                {
                    sb.AppendLine(ResourceStrings.Get(-116904645) + lastResult.GetDetails());
                }
            }

            sb.AppendLine();
        }

        sb.AppendLine(ResourceStrings.Get(-116903343));
        sb.AppendLine(ResourceStrings.Get(-116903348) + startTime.ToString(ResourceStrings.Get(-116903303)));
        // Hours come from TotalHours cast to int, so runs over a day keep counting hours. Minutes
        // and seconds are components. Example: 26 h 5 min 3 s prints 26, 5 and 3.
        sb.AppendLine(ResourceStrings.Get(-116903277) + ((int)totalElapsed.TotalHours).ToString(ResourceStrings.Get(-116907098)) + ResourceStrings.Get(-116909817) + totalElapsed.Minutes.ToString(ResourceStrings.Get(-116907098)) + ResourceStrings.Get(-116909817) + totalElapsed.Seconds.ToString(ResourceStrings.Get(-116907098)));
        sb.AppendLine();
        sb.AppendLine(ResourceStrings.Get(-116903288));
        sb.AppendLine();
        sb.AppendLine(ResourceStrings.Get(-116903253));
        sb.AppendLine(signature);
        return sb.ToString();
    }

    /// <summary>
    /// Maps a raw message to a description by ordered substring checks using ordinal
    /// string.Contains, so the first key found wins when a message holds several. A blank or
    /// unmatched message gives an empty string for code 0 and a generic text for any other code.
    /// The second key maps to that same generic text.
    /// </summary>
    private static string DescribeError(string? message, int code)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return code == 0 ? string.Empty : ResourceStrings.Get(-116903207);
        }

        return message.Contains(ResourceStrings.Get(-116903220))
            ? ResourceStrings.Get(-116903147)
            : message.Contains(ResourceStrings.Get(-116903144))
                ? ResourceStrings.Get(-116903207)
                : message.Contains(ResourceStrings.Get(-116903109))
                    ? ResourceStrings.Get(-116903076)
                    : message.Contains(ResourceStrings.Get(-116903097))
                        ? ResourceStrings.Get(-116903068)
                        : message.Contains(ResourceStrings.Get(-116903057))
                            ? ResourceStrings.Get(-116902990)
                            : message.Contains(ResourceStrings.Get(-116903003))
                                ? ResourceStrings.Get(-116902976)
                                : message.Contains(ResourceStrings.Get(-116902965))
                                    ? ResourceStrings.Get(-116903918)
                                    : message.Contains(ResourceStrings.Get(-116903931))
                                        ? ResourceStrings.Get(-116903904)
                                        : message.Contains(ResourceStrings.Get(-116903893))
                                            ? ResourceStrings.Get(-116903810)
                                            : message.Contains(ResourceStrings.Get(-116903839))
                                                ? ResourceStrings.Get(-116903802)
                                                : message.Contains(ResourceStrings.Get(-116903799))
                                                    ? ResourceStrings.Get(-116903770)
                                                    : message.Contains(ResourceStrings.Get(-116903767))
                                                        ? ResourceStrings.Get(-116903730)
                                                        : message.Contains(ResourceStrings.Get(-116903695))
                                                            ? ResourceStrings.Get(-116903660)
                                                            : message.Contains(ResourceStrings.Get(-116903649))
                                                                ? ResourceStrings.Get(-116903624)
                                                                : code == 0 ? string.Empty : ResourceStrings.Get(-116903207);
    }

    /// <summary>
    /// Works like DescribeError for a single file's message, but with no code fallback. A blank or
    /// unmatched message gives an empty string, and the caller then skips the description line.
    /// </summary>
    private static string DescribeFileError(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return string.Empty;
        }

        return message.Contains(ResourceStrings.Get(-116903645))
            ? ResourceStrings.Get(-116903592)
            : message.Contains(ResourceStrings.Get(-116903613))
                ? ResourceStrings.Get(-116903580)
                : message.Contains(ResourceStrings.Get(-116903569))
                    ? ResourceStrings.Get(-116903546)
                    : message.Contains(ResourceStrings.Get(-116903543))
                        ? ResourceStrings.Get(-116903514)
                        : message.Contains(ResourceStrings.Get(-116903511))
                            ? ResourceStrings.Get(-116903484)
                            : message.Contains(ResourceStrings.Get(-116903473))
                                ? ResourceStrings.Get(-116903452)
                                : string.Empty;
    }

    /// <summary>
    /// A blank name is replaced by a fixed prefix before the time is appended in two formats.
    /// </summary>
    private static string BuildSignature(DateTime time, string? name)
    {
        string prefix = string.IsNullOrWhiteSpace(name) ? ResourceStrings.Get(-116903441) : name;
        return ResourceStrings.Get(-116902371) + prefix + ResourceStrings.Get(-116909647) + time.ToString(ResourceStrings.Get(-116902393)) + ResourceStrings.Get(-116909647) + time.ToString(ResourceStrings.Get(-116902346));
    }

    /// <summary>
    /// Creates a new brush on each call. The looked-up string must convert to a solid colour brush,
    /// or the conversion or the cast throws.
    /// </summary>
    private static SolidColorBrush ParseBrush(string color)
    {
        return (SolidColorBrush)new BrushConverter().ConvertFromString(color);
    }

    /// <summary>
    /// The icon URI is a looked-up prefix followed by the name, and the result must be an absolute
    /// URI.
    /// </summary>
    private static BitmapImage LoadIcon(string name)
    {
        return new BitmapImage(new Uri(ResourceStrings.Get(-116902341) + name, UriKind.Absolute));
    }
}
