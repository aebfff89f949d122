/*
 * Hosts a Windows Forms web browser in a WPF control to preview an HTML document, list its tags
 * and show its title. Setting HtmlText rebuilds the tag list and title, reloads the browser and
 * clears the modified flag. The upload and discard buttons set HtmlText and then raise the flag,
 * which fires Modified. Navigation inside the browser is blocked, and web and mail links are
 * handed to the shell instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalviLin.Data;

namespace ObviRix.ManagementConsole
{
	public partial class HtmlSelectorCtl : UserControl
	{
		readonly System.Windows.Forms.WebBrowser m_browser;

		string m_htmlText;
		bool m_isModified;
		public event EventHandler Modified;

		/// <summary>
		/// Captures the text between the first pair of title tags, ignoring case; because
		/// Singleline is not set, a title split over several lines does not match and yields an
		/// empty string.
		/// </summary>
		static readonly Regex s_HtmlTitleRegex = new Regex(@"<title\b[^>]*>(.*?)</title\b[^>]*>", RegexOptions.IgnoreCase);

		public HtmlSelectorCtl()
		{
			this.InitializeComponent();

			var browser = new System.Windows.Forms.WebBrowser();
			browser.AllowNavigation = true;
			browser.AllowWebBrowserDrop = false;
			browser.WebBrowserShortcutsEnabled = false;
			m_browser = browser;
			m_browser.Navigating += OnNavigatingBrowserClient;
			m_browserHost.Child = m_browser;
		}

		static private void OnNavigatingBrowserClient(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
		{
			// Loading DocumentText goes through about:blank, so that address is let through. Every
			// other navigation is cancelled, whether or not its scheme is opened externally.
			if (String.Compare("about:blank", e.Url.ToString(), true) != 0)
			{
				// Open web and mail links in a separate window and stop the web browser control from navigating:
				string scheme = e.Url.Scheme;
				if (String.Equals(scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
					String.Equals(scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
					String.Equals(scheme, Uri.UriSchemeMailto, StringComparison.OrdinalIgnoreCase))
				{
					var newProcess = new System.Diagnostics.ProcessStartInfo(e.Url.AbsoluteUri);
					newProcess.Verb = "open";
					System.Diagnostics.Process.Start(newProcess);
				}
				e.Cancel = true;
			}
		}

		public void SetSupportedTags(string[] tags)
		{
			m_supportedTagsPanel.Children.Clear();
			if (tags != null)
			{
				// Array.Sort reorders the caller's array in place. Each tag is shown upper-cased
				// after a 16x16 icon, and a null array leaves the panel empty.
				Array.Sort(tags);
				foreach (string name in tags)
				{
					m_supportedTagsPanel.Children.Add(new Image() { Source = new BitmapImage(new Uri("/DalviLin.Theme;component/Images/16x16/HTMLform.png", UriKind.Relative)), Margin = new Thickness(0, 0, 5, 0), Width = 16, Height = 16 });
					m_supportedTagsPanel.Children.Add(new TextBlock() { Foreground = Brushes.White, Text = name.ToUpper(), Margin = new Thickness(0, 0, 15, 0) });
				}
			}
		}

		private static string GetHtmlTitle(string text)
		{
			Match match = s_HtmlTitleRegex.Match(text);
			if (match.Success && match.Groups.Count > 1) return match.Groups[1].Value.Trim();

			return String.Empty;
		}

		public string HtmlText
		{
			get
			{
				return m_htmlText;
			}
			set
			{
				m_htmlText = value;
				m_tagsPanel.Children.Clear();
				if (!String.IsNullOrEmpty(m_htmlText))
				{
					var tags = new SortedList();
					// Group 0 is the whole match, so the key includes the bracket and any slash
					// and runs over spaces: <p class="x"> gives "<P CLASS" and </p> gives "</P".
					// The SortedList keeps one sorted entry per upper-cased key.
					foreach (Match match in Regex.Matches(m_htmlText, @"<[/]?\b((\w| )+)", RegexOptions.IgnoreCase))
					{
						if (match.Success && match.Groups.Count > 1)
						{
							string rawTagName = match.Groups[0].Value;
							if (!tags.Contains(rawTagName.ToUpper())) tags.Add(rawTagName.ToUpper(), null);
						}
					}
					foreach (string tagName in tags.Keys)
					{
						m_tagsPanel.Children.Add(new Image() { Source = new BitmapImage(new Uri("/DalviLin.Theme;component/Images/16x16/HTMLform.png", UriKind.Relative)), Margin = new Thickness(0, 0, 5, 0), Width = 16, Height = 16 });
						m_tagsPanel.Children.Add(new TextBlock() { Foreground = Brushes.White, Text = tagName, Margin = new Thickness(0, 0, 15, 0) });
					}
					m_htmlTitle.Text = "Title: " + GetHtmlTitle(m_htmlText);
				}
				else m_htmlTitle.Text = "No document loaded.";

				((System.Windows.Forms.WebBrowser)m_browserHost.Child).DocumentText = value ?? String.Empty;
				// Resetting to false does not raise Modified, so callers that change the document
				// must set IsModified to true after this assignment.
				this.IsModified = false;
			}
		}

		public bool IsModified
		{
			get
			{
				return m_isModified;
			}
			set
			{
				m_isModified = value;
				// Modified fires on every assignment of true, even when the flag is already true,
				// and never on false.
				if (value && (Modified != null)) Modified(this, new EventArgs());
			}
		}

		private void OnBorderSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps the browser host two units smaller than the border in each direction; for
			// example, a 300x200 border gives minimums of 298x198. The assignment is skipped when
			// the value is unchanged.
			if (m_browserHost.MinWidth != e.NewSize.Width - 2) m_browserHost.MinWidth = e.NewSize.Width - 2;
			if (m_browserHost.MinHeight != e.NewSize.Height - 2) m_browserHost.MinHeight = e.NewSize.Height - 2;
		}

		private void OnClickUpload(object sender, RoutedEventArgs e)
		{
			using (var openFileDlg = new System.Windows.Forms.OpenFileDialog())
			{
				openFileDlg.Title = "Select an HTML document to preview and upload...";
				// The last folder used is stored in the local settings under UploadHTMLFolder;
				// when no folder is stored, the dialog starts in the user's documents folder.
				string lastFolder = LocalDB.Current.GetSetting("UploadHTMLFolder");
				openFileDlg.InitialDirectory = !String.IsNullOrEmpty(lastFolder) ? lastFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				openFileDlg.Filter = "HTML files (*.htm)|*.htm|HTML files (*.html)|*.html";
				if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					LocalDB.Current.SetSetting("UploadHTMLFolder", Path.GetDirectoryName(openFileDlg.FileName));
					using (var reader = new StreamReader(openFileDlg.FileName))
					{
						this.HtmlText = reader.ReadToEnd();
					}
					this.IsModified = true;
				}
			}
		}

		private void OnClickDiscard(object sender, RoutedEventArgs e)
		{
			this.HtmlText = null;
			// Null returns the preview to the "No document loaded." state with no tags, before the
			// flag is raised.
			this.IsModified = true;
		}
	}
}
