/*
 * Builds the disclaimer page. On Loaded it fills every labelled element from resource strings,
 * then takes a SHA-256 hash of the visible text in DisclaimerPanel. If that hash differs from a
 * stored value, it shows an error and shuts the application down with exit code 1. Two checkboxes
 * report through AgreementChanged whether both are ticked, and the about link opens DetailsDialog
 * modally. ApplyTexts has to run before VerifyDisclaimer so the hash covers the assigned texts.
 */
using System;
using System.Collections.Frozen;
using System.Management;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using FakeCapacityRWChecker;
using Microsoft.Win32;

namespace App.Media;

public sealed partial class LicensePage : UserControl
{
	/// <summary>
	/// Raised on every checkbox change, with true only while both boxes are ticked, so unticking
	/// either one sends false.
	/// </summary>
	public event Action<bool>? AgreementChanged;

	public LicensePage()
	{
		InitializeComponent();
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		ApplyTexts();
		// Must follow ApplyTexts, because the hash is taken over the text just assigned; swapping
		// the order would hash whatever the markup held instead.
		VerifyDisclaimer();
	}

	private void ApplyTexts()
	{
		TitleText.Text = ResourceStrings.Get(-116913733);
		DisclaimerText1.Text = ResourceStrings.Get(-116913684);
		DisclaimerText2.Text = ResourceStrings.Get(-116912583);
		DisclaimerText3.Text = ResourceStrings.Get(-116912344);
		DisclaimerText4.Text = ResourceStrings.Get(-116912311);
		DisclaimerText5.Text = ResourceStrings.Get(-116913118);
		DisclaimerText6.Text = ResourceStrings.Get(-116913075);
		DisclaimerText7.Text = ResourceStrings.Get(-116912762);
		DisclaimerText8.Text = ResourceStrings.Get(-116912723);
		DisclaimerText9.Text = ResourceStrings.Get(-116911510);
		DisclaimerText10.Text = ResourceStrings.Get(-116911427);
		DisclaimerText11.Text = ResourceStrings.Get(-116911456);
		DisclaimerText12.Text = ResourceStrings.Get(-116911159);
		DisclaimerText13.Text = ResourceStrings.Get(-116911108);
		NoticeRun1.Text = ResourceStrings.Get(-116911879);
		NoticeRun2.Text = ResourceStrings.Get(-116911846);
		NoticeRun3.Text = ResourceStrings.Get(-116911809);
		NoticeRun4.Text = ResourceStrings.Get(-116911778);
		NoticeRun5.Text = ResourceStrings.Get(-116911775);
		DisclaimerText14.Text = ResourceStrings.Get(-116911736);
		DisclaimerText15.Text = ResourceStrings.Get(-116911693);
		DisclaimerText16.Text = ResourceStrings.Get(-116910468);
		DisclaimerText17.Text = ResourceStrings.Get(-116910443);
		DisclaimerText18.Text = ResourceStrings.Get(-116910092);
		DisclaimerText19.Text = ResourceStrings.Get(-116910099);
		WarningRun1.Text = ResourceStrings.Get(-116910996);
		WarningRun2.Text = ResourceStrings.Get(-116910897);
		WarningRun3.Text = ResourceStrings.Get(-116910804);
		DisclaimerText20.Text = ResourceStrings.Get(-116910717);
		DisclaimerText21.Text = ResourceStrings.Get(-116910682);
		DisclaimerText22.Text = ResourceStrings.Get(-116909487);
		DisclaimerText23.Text = ResourceStrings.Get(-116909454);
		DisclaimerText24.Text = ResourceStrings.Get(-116909323);
		DisclaimerText25.Text = ResourceStrings.Get(-116909296);
		AboutLinkRun.Text = ResourceStrings.Get(-116909303);
		ClosingText.Text = ResourceStrings.Get(-116909268);
		AgreeCheckBox.Content = ResourceStrings.Get(-116909191);
		ConfirmCheckBox.Content = ResourceStrings.Get(-116909064);
	}

	private void VerifyDisclaimer()
	{
		// The comparison is ordinal and case-sensitive, so the stored value matches only as 64
		// lowercase hex characters, the form ComputeHash produces.
		if (!string.Equals(ComputeHash(CollectText(DisclaimerPanel)), ResourceStrings.Get(-116910079), StringComparison.Ordinal))
		{
			MessageBox.Show(ResourceStrings.Get(-116910008), ResourceStrings.Get(-116909945), MessageBoxButton.OK, MessageBoxImage.Hand);
			Application.Current.Shutdown(1);
		}
	}

	/// <summary>
	/// Walks the visual tree depth-first in child order. A TextBlock adds its text plus a newline
	/// and is not descended into; any other element is recursed. Blank or whitespace-only blocks
	/// add nothing. For example, blocks "A", " " and "B" give "A\nB\n".
	/// </summary>
	private static string CollectText(DependencyObject parent)
	{
		StringBuilder stringBuilder = new StringBuilder();
		int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
		for (int i = 0; i < childrenCount; i++)
		{
			DependencyObject child = VisualTreeHelper.GetChild(parent, i);
			if (child is TextBlock textBlock)
			{
				string text = GetTextBlockText(textBlock);
				if (!string.IsNullOrWhiteSpace(text))
				{
					stringBuilder.Append(text).Append('\n');
				}
			}
			else
			{
				stringBuilder.Append(CollectText(child));
			}
		}
		return stringBuilder.ToString();
	}

	private static string GetTextBlockText(TextBlock textBlock)
	{
		// When the block has inlines, it is rebuilt from them rather than read from Text, so runs
		// and line breaks shape the hashed string.
		if (textBlock.Inlines.Count > 0)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (Inline item in textBlock.Inlines)
			{
				AppendInline(stringBuilder, item);
			}
			return stringBuilder.ToString();
		}
		return textBlock.Text;
	}

	/// <summary>
	/// A Run appends its text, and a LineBreak appends '\n'. A Span recurses into its children,
	/// which also covers Bold, Italic and Hyperlink because they derive from Span. Any other inline
	/// is skipped. For example, Run "a", LineBreak, then Bold holding Run "b" gives "a\nb".
	/// </summary>
	private static void AppendInline(StringBuilder builder, Inline inline)
	{
		if (inline is Run run)
		{
			builder.Append(run.Text);
			return;
		}
		if (!(inline is LineBreak))
		{
			if (inline is not Span span)
			{
				return;
			}
			foreach (Inline child in span.Inlines)
			{
				AppendInline(builder, child);
			}
		}
		else
		{
			builder.Append('\n');
		}
	}

	private static string ComputeHash(string text)
	{
		// Converts the text to UTF-8 bytes, hashes them with SHA-256, and turns the 32-byte hash
		// into uppercase hex, which is then lowered to 64 lowercase characters.
		return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
	}

	private void OnCheckChanged(object sender, RoutedEventArgs e)
	{
		// IsChecked is bool?, so comparing with true treats the indeterminate null state as
		// unticked.
		AgreementChanged?.Invoke(AgreeCheckBox.IsChecked == true && ConfirmCheckBox.IsChecked == true);
	}

	private void OnAboutLinkClick(object sender, RoutedEventArgs e)
	{
		// Shown modally, and its IsAccepted result is not read here.
		new DetailsDialog().ShowDialog();
	}
}
