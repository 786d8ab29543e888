using System.Windows;
using System.Windows.Input;

namespace App.Media;

public sealed partial class ConfirmDialog : Window
{
    /// <summary>
    /// Stays false unless OK is clicked, so closing any other way reads as cancel.
    /// </summary>
    private bool confirmed;

    public ConfirmDialog(string title, string message)
    {
        InitializeComponent();
        TitleText.Text = title;
        MessageText.Text = message;
    }

    public bool GetConfirmed()
    {
        return confirmed;
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        confirmed = true;
        Close();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnWindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }
}
