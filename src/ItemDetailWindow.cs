/*
 * Shows one media item's icon, display name, sub-label, subtype and two device identifiers in a
 * window whose fixed captions come from a label table. It records whether the user closed it with
 * OK. The constructor fills the content. OK and Cancel each set a private flag before closing, and
 * the caller reads that flag through GetDialogResult once the window has closed.
 */
using System;
using FakeCapacityRWChecker.WpfMock.UIStrings;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App.Media;

public sealed partial class ItemDetailWindow : Window
{
    /// <summary>
    /// Stays false unless OK is clicked, so closing the window any other way reads as not
    /// confirmed.
    /// </summary>
    private bool confirmed;

    public ItemDetailWindow(MediaItem item)
    {
        InitializeComponent();
        // Must follow InitializeComponent, because the named elements it writes exist only after
        // that call.
        ApplyLabels();
        // The Uri constructor throws on a null or relative IconUri, so such an item makes
        // construction fail.
        ThumbnailImage.Source = new BitmapImage(new Uri(item.IconUri));
        DisplayNameText.Text = item.DisplayName;
        SubLabelText.Text = item.SubLabel;
        MediaSubTypeText.Text = item.MediaSubType;
        DetailText1.Text = item.DeviceId;
        DetailText2.Text = item.PnpDeviceId;
    }

    /// <summary>
    /// Window.DialogResult is not used; this flag is the only record of the user's choice.
    /// </summary>
    public bool GetDialogResult()
    {
        return confirmed;
    }

    private void SetDialogResult(bool value)
    {
        confirmed = value;
    }

    private void ApplyLabels()
    {
        base.Title = DetailLabels.llIiIliIllIi.aoq;
        HeadingText.Text = DetailLabels.llIiIliIllIi.aor;
        Line2Text.Text = DetailLabels.llIiIliIllIi.aos;
        Line3Text.Text = DetailLabels.llIiIliIllIi.aot;
        Run1.Text = DetailLabels.llIiIliIllIi.aou;
        Run2.Text = DetailLabels.llIiIliIllIi.aov;
        Run3.Text = DetailLabels.llIiIliIllIi.aow;
        Line6Text.Text = DetailLabels.llIiIliIllIi.aox;
        Line7Text.Text = DetailLabels.llIiIliIllIi.aoy;
        Line8Text.Text = DetailLabels.llIiIliIllIi.aoz;
        Line9Text.Text = DetailLabels.llIiIliIllIi.apa;
        CancelButton.Content = DetailLabels.llIiIliIllIi.apc;
        OkButton.Content = DetailLabels.llIiIliIllIi.apd;
    }

    private void OnOkClick(object sender, RoutedEventArgs args)
    {
        SetDialogResult(value: true);
        Close();
    }

    private void OnCancelClick(object sender, RoutedEventArgs args)
    {
        SetDialogResult(value: false);
        Close();
    }

    private void OnWindowMouseDown(object sender, MouseButtonEventArgs args)
    {
        DragMove();
    }
}
