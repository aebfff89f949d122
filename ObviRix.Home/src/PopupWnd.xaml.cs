/*
 * Shows stored login or logout HTML popups in a modal window that hosts a WinForms browser.
 * ShowPopup runs DoShowPopup directly on an STA thread, and otherwise queues it on the application
 * dispatcher. DoShowPopup takes the HTML from Popups and clears that slot, so each popup appears
 * only once. Navigation inside the window is always cancelled, except for about:blank; http, https
 * and mailto links open externally instead.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using DalviLin.Data;
using System.Threading;
using System.Text.RegularExpressions;
using System.Diagnostics;
using DalviLin.Controls;

namespace ObviRix
{
	public partial class PopupWnd : Window
	{
		readonly WebBrowser Browser;

		public PopupWnd(string htmlText, bool allowGoToHome)
		{
			InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, image_minimize : LogoImage);

			Browser = new WebBrowser();
			Browser.AllowNavigation = true;
			Browser.AllowWebBrowserDrop = false;
			Browser.WebBrowserShortcutsEnabled = false;
			Browser.Navigating += WebBrowser_Navigating;

			// Loading DocumentText navigates to about:blank, which is why the Navigating handler
			// lets that URL pass.
			Browser.DocumentText = htmlText;
			BrowserHost.Child = Browser;
			var title = GetPopUpTitle(htmlText);
			if (!String.IsNullOrEmpty(title))
				Title = Title + " - " + title;
			ChatPanel.Visibility = BrowserChat.IsAvailable ? Visibility.Visible : Visibility.Collapsed;
			if (allowGoToHome)
			{
				HomeActionPanel.Visibility = Visibility.Visible;
				ExitButton.Visibility = Visibility.Hidden;
			}
			else
			{
				HomeActionPanel.Visibility = Visibility.Hidden;
				ExitButton.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Without Singleline, the title must sit on one line. For example, "&lt;title&gt; Welcome
		/// &lt;/title&gt;" yields "Welcome".
		/// </summary>
		static readonly Regex TitleRegex = new Regex("<title>(.*)</title>", RegexOptions.IgnoreCase);
		static string GetPopUpTitle(string htmlText)
		{
			Match m = TitleRegex.Match(htmlText);
			if (m.Success && m.Groups.Count > 1)
				return m.Groups[1].Value.Trim();
			return String.Empty;
		}

		static void WebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			if (String.Compare("about:blank", e.Url.ToString(), true) != 0)
			{
				string scheme = e.Url.Scheme;
				// Other schemes are cancelled without opening anything.
				if (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeMailto)
				{
					ProcessStartInfo procInfo = new ProcessStartInfo(e.Url.ToString());
					procInfo.Verb = "Open";
					Process.Start(procInfo);
				}

				e.Cancel = true;
			}
		}

		public static void ShowPopup(string key)
		{
			// When not on an STA thread and there is no dispatcher, no popup is shown.
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
				DoShowPopup(key);
			else if (System.Windows.Application.Current.Dispatcher != null)
				System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => DoShowPopup(key)));
		}
		static void DoShowPopup(string key)
		{
			string htmlText = null;
			bool allowGoToHome = false;
			// An unknown key leaves htmlText null, so nothing is shown. Only the login popup shows
			// the home panel.
			switch(key.ToLower())
			{
				case "login":
					htmlText = Popups.LoginPopup;
					Popups.LoginPopup = null;
					allowGoToHome = true;
					break;
				case "logout":
					htmlText = Popups.LogoutPopup;
					Popups.LogoutPopup = null;
					break;
			}
			if(!string.IsNullOrEmpty(htmlText))
			{
				var popup = new PopupWnd(htmlText, allowGoToHome);
				popup.ShowDialog();
			}
		}

		private void BCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void BChat_Click(object sender, RoutedEventArgs e)
		{
			BrowserChat.StartChat();
			// Closes with false, the same result as cancelling.
			DialogResult = false;
		}
	}
}
