using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text.RegularExpressions;
using System.Xml;
using Allador.Util;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

using DalviLin.Data;
using DalviLin.Printing;
using DalviLin.Runtime;
using DalviLin.Controls;

using UserControl = System.Windows.Controls.UserControl;

namespace DalviLin.Viewers
{
	/// <summary>
	/// Interaction logic for HTMLViewer.xaml
	/// </summary>
	public partial class HTMLViewer : UserControl, IPrint, IViewer
	{
		/// <summary>
		/// The constructor creates this and Stop sets it to null; queueAdditionalContentRequests
		/// returns when it is null, so callbacks that arrive after Stop do nothing.
		/// </summary>
		private WebBrowserEx browser;
		private XmlNode node;
		private string htmlPath;
		private string index;
		private ContentHandlerArgs contentArgs;
		/// <summary>
		/// Set when the linked-page scan runs, so that scan happens at most once per viewer even
		/// though the queue method is re-entered after every asset.
		/// </summary>
		private bool rendered = false;
		/// <summary>
		/// Only Stop sets this; once it is true, queueAdditionalContentRequests returns at once.
		/// </summary>
		private bool webpageLoaded = false;
		/// <summary>
		/// loadStartTime is set when navigation begins and loadEndTime in Stop; Score needs both.
		/// </summary>
		private DateTime? loadStartTime;
		private DateTime? loadEndTime;

		public HTMLViewer()
		{
			InitializeComponent();
			this.Visibility = Visibility.Collapsed;
			this.browser = new WebBrowserEx();
			// The browser's own context menu appears only when Debug.IsEnabled; otherwise it is
			// replaced with a menu holding just Copy and Select All.
			this.browser.IsWebBrowserContextMenuEnabled = Debug.IsEnabled;
			this.browser.AllowWebBrowserDrop = false;
			this.browser.AllowNavigation = true;
			this.browser.WebBrowserShortcutsEnabled = false;
			if (!this.browser.IsWebBrowserContextMenuEnabled)
			{
				this.browser.ContextMenuStrip = new ContextMenuStrip();
				this.browser.ContextMenuStrip.Items.Add("Copy", null, OnCopy);
				this.browser.ContextMenuStrip.Items.Add("Select All", null, OnSelectAll);
			}
			this.browser.NewWindow += new System.ComponentModel.CancelEventHandler(this.OnNewWindow);
			this.wfhost.Child = this.browser;
		}

		private void OnCopy(object sender, EventArgs e)
		{
			try {
				// Any exception, for example when no document is loaded yet, is ignored, so the
				// menu item simply does nothing.
				this.browser.Document.ExecCommand("Copy", true, null);
			} catch {
			}
		}

		private void OnSelectAll(object sender, EventArgs e)
		{
			try {
				this.browser.Document.ExecCommand("SelectAll", true, null);
			} catch {
			}
		}

		public System.Windows.Forms.WebBrowser Browser {
			get { return this.browser; }
		}


		public bool ShowTitle {
			get { return this.titlePanel.Visibility == Visibility.Visible; }
			set { this.titlePanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		private void OnNewWindow(object o, CancelEventArgs e)
		{
			// The code treats StatusText as the URL of the link being opened. It turns that URL
			// into a local path and splits it at '?', so tokens[0] is the file and tokens[1], if
			// present, is its query.
			string[] tokens = browser.StatusText.Replace("file:///", "").Replace("/", "\\").Replace("%20", " ").Replace("%3D", "=").Split('?');

			System.Windows.Threading.DispatcherOperationCallback showHTMLWindow = delegate(object obj) {
				Window window;

				// Files ending in .wmv or .avi (checked case-insensitively) open in a VideoWindow;
				// everything else opens in an HtmlWindow.
				if (tokens[0].ToLower().EndsWith(".wmv") || tokens[0].ToLower().EndsWith(".avi"))
					window = new VideoWindow(tokens[0]);
				else {
					window = new HtmlWindow(tokens[0]);
					//
					// If this is a link to an audio file use it to allow audio to be played while a page is loaded.
					//
					if (tokens.Length > 1) {
						string[] parameters = tokens[1].Split('=');
						if (parameters.Length == 2 && String.Compare(parameters[0], "audio", true) == 0 && parameters[1].ToLower().EndsWith(".wav")) {
							string audioFilePath = Paths.ExtractRelativePath(System.IO.Path.GetDirectoryName(tokens[0]), parameters[1]);
							((HtmlWindow)window).LoadWavAudio(audioFilePath);
						}
					}
				}

				window.ShowDialog();

				return null;
			};

			// Cancelling stops the browser from opening its own window; the dialog is opened after
			// this handler returns, through the dispatcher, rather than inside the browser event.
			e.Cancel = true;
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate() { showHTMLWindow(null); });
		}

		private static void parseNode(XmlNode node, out string href, out string index, out string htmlPath)
		{
			// The href attribute must be present; index falls back to an empty string, and the
			// page path is href resolved against the Outlines folder.
			href = node.Attributes["href"].Value;
			index = node.Attributes["index"] == null ? "" : node.Attributes["index"].Value;
			htmlPath = Paths.ExtractRelativePath("Outlines", href);
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.DataContext is XmlNode) {
				this.node = (XmlNode)this.DataContext;
				string name = this.node.Name;

				// A Section with no children counts as a Resource, so only a Section that has
				// children gets the "Section Introduction" title.
				if (name == "Section" && this.node.ChildNodes.Count == 0) name = "Resource";
				if (name == "Section") tbTitle.Text = "Section Introduction";
				string href;
				HTMLViewer.parseNode(this.node, out href, out this.index, out this.htmlPath);

				processContentRequest();

			} else if (this.DataContext is string) {
				this.htmlPath = (string)this.DataContext;
				if (this.htmlPath.ToLower().StartsWith("file://") || System.IO.Path.IsPathRooted(this.htmlPath)) {
					this.browser.Navigate(this.htmlPath);
					this.Visibility = System.Windows.Visibility.Visible;
					this.loadStartTime = DateTime.Now;
				} else {
					processContentRequest();
				}
			}
		}

		public static Preload[] GetPreloads(XmlNode node)
		{
			//
			// Parse the URL to extract the path and index.
			//
			string href;
			string index;
			string htmlPath;
			HTMLViewer.parseNode(node, out href, out index, out htmlPath);

			// When the current source holds the page, the preloads are the files the page
			// references, each tagged with the page's index; otherwise the only preload is the
			// page itself.
			if (ContentRetriever.CurrentSource != null && ContentRetriever.ContentExists(htmlPath)) {
				//
				// Resolve relative links in the source to absolute paths.
				//
				ContentSource source = ContentRetriever.CurrentSource;
				if (source != null && !String.IsNullOrEmpty(source.ResolvedPath)) {
					List<string> sources = new List<string> ();
					HTMLHelper.BuildFilePathsForHTML(source.ResolvedPath, htmlPath, sources);

					List<Preload> preloads = new List<Preload> ();
					foreach (string path in sources) {
						preloads.Add(new Preload(path, index));
					}
					return preloads.ToArray();
				}
			}
			return new Preload[] { new Preload(htmlPath, index) };
		}


		private void processContentRequest()
		{
			ContentRetriever.RequestContent(
				node,
				htmlPath,
				null,
				index + " " + System.IO.Path.GetFileName(htmlPath),
				this,
				this.OnContentHandler,
				ContentRequestPriority.High,
				true,
				false,
				true
			);
		}



		private static readonly Regex stripCommentsRegex = new Regex("<!--.*?--\\s*>", RegexOptions.Singleline);
		private static readonly Regex hrefLinkRegex = new Regex("<a\\s+href\\s*=\\s*\"([^\"#]*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		/// <summary>
		/// Work queue of asset paths. discoverAdditionalHTMLPages and the linked-page scan fill it,
		/// and queueAdditionalContentRequests takes items from the front. Because it is a list, a
		/// file referenced twice is requested twice.
		/// </summary>
		private readonly List<string> requestedPageAssets = new List<string>();


		/// <summary>
		/// Runs on the dispatcher after the page arrives. It queues the page's own assets and then
		/// starts the queue. If reading the page throws, nothing is queued and this method does not
		/// start the queue.
		/// </summary>
		private void discoverAdditionalHTMLPages()
		{
			try {
				HTMLHelper.BuildFilePathsForHTML(contentArgs.ContentSource.ResolvedPath, htmlPath, requestedPageAssets);
				queueAdditionalContentRequests();
			} catch {
				//
				// Not much to do if we failed here.
				//
			}
		}

		/// <summary>
		/// Each call does one step. If assets are waiting, it requests the next one, and that
		/// request's final callback calls this method again. If the queue is empty, it scans linked
		/// pages once, then either restarts the queue or navigates. For example, with [a.css,
		/// b.png] it requests a.css, then b.png, then on the third call finds the queue empty and
		/// runs the scan.
		/// </summary>
		private void queueAdditionalContentRequests() {
			if (this.browser == null) return;

			try {
				if (webpageLoaded) { return; }

				if (this.requestedPageAssets.Count == 0) {
					//
					// Scan the page for linked pages and collect their assets too.
					//
					if (!this.rendered) {
						this.rendered = true;

						string htmlPathDir = System.IO.Path.GetDirectoryName(htmlPath);

						string html;
						using (StreamReader textStream = new StreamReader(Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, htmlPath))) {
							html = textStream.ReadToEnd();
						}
						html = stripCommentsRegex.Replace(html, "");

						foreach (Match match in hrefLinkRegex.Matches(html)) {
							if (match.Groups[1].Length == 0) continue;
							try {

							// The link is resolved to a path before it is decoded. Each match has
							// its own try, so an unreadable linked page does not stop the other
							// links from being scanned.
							string path = Paths.ExtractRelativePath(htmlPathDir, match.Groups[1].Value.Replace('/', '\\')).Replace("%20", " ").Replace("%3D", "=");
							string[] tokens = path.Split(new char[] { '?' });
							foreach (string token in tokens) {
								//
								// Skip the audio token if present.
								//
								string tok = token;
								if (tok.ToLower().StartsWith("audio=")) {
									continue;
								}
								string[] parameters = tok.Split(new char[] { '=' });

								// For a name=value piece the value is the linked page; a plain
								// piece is the page itself.
								string linkedPath = parameters.Length > 1 ? parameters[1] : parameters[0];
								HTMLHelper.BuildFilePathsForHTML(contentArgs.ContentSource.ResolvedPath, linkedPath, requestedPageAssets);
							}
							} catch {
							}
						}
					}

					// Navigation happens only when the queue is still empty after the scan. Each
					// earlier asset was requested only after the one before it reported a final
					// status.
					if (this.requestedPageAssets.Count > 0) {
						this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)queueAdditionalContentRequests);
					} else {
						this.browser.Navigate(Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, htmlPath));
						this.Visibility = System.Windows.Visibility.Visible;
						this.loadStartTime = DateTime.Now;
					}
				} else {
					string asset = this.requestedPageAssets[0];
					this.requestedPageAssets.RemoveAt(0);
					//
					// If the file is a .mnu file or a .smi file we need to wait until they are complete.
					//
					bool wait = ((Path.GetExtension(asset) ?? "").ToLower() == ".mnu" || (Path.GetExtension(asset) ?? "").ToLower() == ".smi");

					ContentRetriever.RequestContent(
						contentArgs.ContentSource,
						asset,
						null,
						index + " " + Path.GetFileName(asset),
						this,
						this.OnDownloadProgress,
						wait ? ContentRequestPriority.Normal : ContentRequestPriority.High,
						true,
						wait,
						!wait
					);
				}
			} catch {
				//
				// We should probably handle this in a nicer way.
				//
			}
		}



		private DownloadProgress downloadProgress = null;

		public DownloadProgress DownloadProgressControl {
			get { return this.downloadProgress; }
			// Besides storing the control, the setter makes this viewer its AcceptableSender.
			set { this.downloadProgress = value; this.downloadProgress.AcceptableSender = this; }
		}

		private void OnContentHandler(ContentHandlerArgs args)
		{
			// Only a successful page retrieval starts asset discovery, and that discovery is
			// deferred to the dispatcher. Progress is reported for every status, to the assigned
			// control if one is set, or else to ViewerFactory.
			if (args.RetrievalStatus == RetrievalStatus.Success) {
				this.contentArgs = args;
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)discoverAdditionalHTMLPages);
			}
			//
			// Send progress report.
			//
			if (this.DownloadProgressControl != null) this.DownloadProgressControl.DoProgress(this, args);
			else ViewerFactory.DoProgress(this, args);
		}

		private void OnDownloadProgress(ContentHandlerArgs args)
		{
			if (this.DownloadProgressControl != null) this.DownloadProgressControl.DoProgress(this, args);
			else ViewerFactory.DoProgress(this, args);

			// Any status other than Progress, failures included, advances the queue, so only one
			// asset is in flight at a time.
			if (args.RetrievalStatus != RetrievalStatus.Progress) {
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)queueAdditionalContentRequests);
			}
		}

		public void Stop()
		{
			// The control is hidden and the browser disposed, then detached from the host; the
			// field is set to null so any queued callback finds no browser.
			this.Visibility = System.Windows.Visibility.Hidden;
			this.wfhost.Visibility = System.Windows.Visibility.Hidden;
			this.browser.Visible = false;
			this.browser.Dispose();
			this.wfhost.Child = null;
			this.browser = null;
			//
			// This windows will no longer receive download or missing content messages.
			//
			webpageLoaded = true;
			this.loadEndTime = DateTime.Now;
		}

		public void Score()
		{
			// The seconds are rounded to the nearest whole number. For example, 5.4 s rounds to 5
			// and is not posted, 90 s posts 90, and 1800 s is capped to 1200.
			if (this.node != null && this.loadStartTime != null && this.loadEndTime != null && this.loadEndTime > this.loadStartTime) {
				uint time = System.Convert.ToUInt32(this.loadEndTime.Value.Subtract(loadStartTime.Value).TotalSeconds);
				//
				// Don't count timespans under five seconds (counted as bounce).
				//
				if (time > 5) {
					//
					// Cap this at twenty minutes.
					//
					if (time > 1200) time = 1200;
					Scores.PostScore(node, 0, 1, time);
				}
			}
		}

		#region IPrint Members

		public void Print()
		{
			// Printing happens only while the control is visible. The header shows the short date,
			// the index, the node's title and the current product's title; a missing title or
			// product becomes an empty string.
			if (this.IsVisible) {
				string title = node == null || node.Attributes["title"] == null ? "" : node.Attributes["title"].Value;

				Product product = RuntimeData.GetData("CURRENT_PRODUCT") as Product;
				string productName = product == null ? "" : product.Title;

				this.browser.ShowPrintDialog("", string.Format("LabSim - {0:d} - {1} {2} - {3}", DateTime.Now, this.index, title, productName));
			}
		}


		#endregion

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The host stays 6 pixels smaller than the control, and 40 pixels shorter when the
			// title panel is shown, leaving room for the title.
			this.wfhost.MinWidth = e.NewSize.Width - 6;
			if (this.ShowTitle) this.wfhost.MinHeight = e.NewSize.Height - 40;
			else this.wfhost.MinHeight = e.NewSize.Height - 6;
		}
	}
}
