/*
 * A draggable window that fills its title, heading, message lines, detail runs and two buttons
 * from label strings when constructed, and records whether it was dismissed through OK. Only the
 * OK handler sets the accepted flag, so IsAccepted reads true only after that path. The other
 * button passes a resource string to Launcher.Open and leaves the window open.
 */
using System.Collections.Frozen;
using System.Management;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using FakeCapacityRWChecker;
using FakeCapacityRWChecker.WpfMock;
using Microsoft.Win32;

namespace App.Media;

public sealed partial class DetailsDialog : Window
{
	/// <summary>
	/// Starts false, and only OnOkClick sets it, so closing any other way reports false.
	/// </summary>
	private bool accepted;

	public bool IsAccepted()
	{
		return accepted;
	}

	private void SetAccepted(bool value)
	{
		accepted = value;
	}

	public DetailsDialog()
	{
		InitializeComponent();
		// The named elements exist only once InitializeComponent has run, so the texts must be
		// applied after it.
		ApplyTexts();
	}

	private void ApplyTexts()
	{
		base.Title = UIStrings.DetailLabels.cn.aof;
		HeadingText.Text = UIStrings.DetailLabels.cn.aog;
		MessageText1.Text = UIStrings.DetailLabels.cn.aoh;
		MessageText2.Text = UIStrings.DetailLabels.cn.aoi;
		MessageText3.Text = UIStrings.DetailLabels.cn.aoj;
		DetailRun1.Text = UIStrings.DetailLabels.cn.aok;
		DetailRun2.Text = UIStrings.DetailLabels.cn.aol;
		DetailRun3.Text = UIStrings.DetailLabels.cn.aom;
		DetailRun4.Text = UIStrings.DetailLabels.cn.aon;
		OkButton.Content = UIStrings.DetailLabels.cn.aop;
		OpenLinkButton.Content = UIStrings.DetailLabels.cn.aoo;
	}

	private void OnOkClick(object sender, RoutedEventArgs e)
	{
		SetAccepted(value: true);
		// The flag is set before Close so a caller reading IsAccepted after ShowDialog returns
		// sees true.
		Close();
	}

	private void OnOpenLinkClick(object sender, RoutedEventArgs e)
	{
		Launcher.Open(ResourceStrings.Get(-116914965));
	}

	private void OnWindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		DragMove();
	}
}
