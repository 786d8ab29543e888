/*
 * A start page whose version line is set in the constructor from a resource string. The remaining
 * labels and the start button text are filled from UIStrings.cf on Loaded. The start button only
 * raises StartRequested, leaving navigation to the subscriber. The link button passes a resource
 * string to Launcher.Open.
 */
using System;
using System.Collections.Frozen;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using FakeCapacityRWChecker;
using FakeCapacityRWChecker.WpfMock;
using Microsoft.Win32;

namespace App.Media;

public sealed partial class WelcomePage : UserControl
{
	public event Action? StartRequested;

	public WelcomePage()
	{
		InitializeComponent();
		// Set here rather than in ApplyTexts, so it is in place before the first load and is not
		// reassigned on later Loaded events.
		VersionText.Text = ResourceStrings.Get(-116905461);
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		// Loaded can fire again when the control is re-added to the tree, and each time it
		// reapplies the same texts.
		ApplyTexts();
	}

	private void ApplyTexts()
	{
		TitleText.Text = UIStrings.cf.aku;
		SubtitleText.Text = UIStrings.cf.akv;
		InfoText1.Text = UIStrings.cf.akw;
		InfoText2.Text = UIStrings.cf.akx;
		InfoText3.Text = UIStrings.cf.aky;
		InfoText4.Text = UIStrings.cf.akz;
		InfoText5.Text = UIStrings.cf.ala;
		InfoText6.Text = UIStrings.cf.alb;
		InfoText7.Text = UIStrings.cf.alc;
		InfoText8.Text = UIStrings.cf.ald;
		InfoText9.Text = UIStrings.cf.ale;
		InfoText10.Text = UIStrings.cf.alf;
		InfoText11.Text = UIStrings.cf.alg;
		InfoText12.Text = UIStrings.cf.alh;
		StartButton.Content = UIStrings.cf.ali;
	}

	private void OnStartClick(object sender, RoutedEventArgs e)
	{
		// With no subscriber attached, the click does nothing.
		StartRequested?.Invoke();
	}

	private void OnLinkButtonClick(object sender, RoutedEventArgs e)
	{
		Launcher.Open(ResourceStrings.Get(-116915197));
	}
}
