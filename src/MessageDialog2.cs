/*
 * A modal prompt whose title, message and button labels come from the caller. Back sets
 * DialogResult to false and Next sets it to true, so ShowDialog returns the choice. Hiding one
 * button lets the other span all three grid columns, and on load the window moves 40 units down.
 */
using System.Collections.Frozen;
using System.Management;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using FakeCapacityRWChecker;

namespace App.Media;

public sealed partial class MessageDialog2 : Window
{
	/// <summary>
	/// If both flags are false, only the showBack branch runs and Next stays visible. Hidden keeps
	/// the button's layout slot, which is why the column span is widened explicitly.
	/// </summary>
	public MessageDialog2(string title, string message, string backText = "← 戻る", string nextText = "結果表示 →", bool showBack = true, bool showNext = true)
	{
		InitializeComponent();
		TitleText.Text = title;
		MessageText.Text = message;
		BackButton.Content = backText;
		NextButton.Content = nextText;
		base.Loaded += OnLoaded;
		if (!showBack)
		{
			BackButton.Visibility = Visibility.Hidden;
			Grid.SetColumn(NextButton, 0);
			Grid.SetColumnSpan(NextButton, 3);
		}
		else if (!showNext)
		{
			NextButton.Visibility = Visibility.Hidden;
			Grid.SetColumnSpan(BackButton, 3);
		}
	}

	private void OnBackClick(object sender, RoutedEventArgs e)
	{
		// Assigning DialogResult throws InvalidOperationException unless the window was opened
		// with ShowDialog.
		base.DialogResult = false;
		Close();
	}

	private void OnNextClick(object sender, RoutedEventArgs e)
	{
		base.DialogResult = true;
		Close();
	}

	private void OnWindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		DragMove();
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		// Applied after the startup position has placed the window, so the shift is relative to
		// that spot, in device-independent units.
		base.Top += 40.0;
	}
}
