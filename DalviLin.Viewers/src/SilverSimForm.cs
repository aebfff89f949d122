/*
 * Shows simulations in one shared modal form that hosts a WebBrowser ActiveX control. The form
 * opens xsimengine.html for the given package and file, and then polls the page every second for a
 * "viewerResponse" element. When that element has content, the decoded text is stored in the
 * static _response and the form closes with OK. If the registry reports Internet Explorer 8 or
 * later, ie8zoom.html is loaded first and the sim is opened when that page completes. A user close
 * asks the page to finish and cancels the close until the response arrives.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Microsoft.Win32;
using mshtml;
using ValroDex.Resources;

namespace DalviLin.Viewers
{
	public class SilverSimForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The single instance, created lazily by Init under a lock on the type and reused for
		/// every ShowSim call.
		/// </summary>
		internal static SilverSimForm simpleton;
		internal System.Threading.Timer timer;
		internal bool timeout;
		internal AxSHDocVw.AxWebBrowser browser;
		internal string xapPath;
		internal string simPath;

		/// <summary>
		/// Set by the static constructor from the major part of the registry Version, so "8.0.6001"
		/// gives 8 and true. Any failure leaves it false.
		/// </summary>
		internal static bool _betterExp;
		
		// set by the sim player
		internal static ViewerResponse _response;

		private Guid _timerID;

		// Required designer variable.
		private System.ComponentModel.IContainer components = null;

		private SilverSimForm()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			// The browser is made 4 pixels larger than the client area and placed at (-2,-2),
			// which hides 2 pixels on each side.
			doBrowserSizeThings();
		}

		static SilverSimForm()
		{
			try
			{
				RegistryKey i = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer", false);
				if (i != null)
				{
					string v = (string)i.GetValue("Version");
					if (v.Contains(".") && Convert.ToInt32(v.Split('.')[0]) >= 8)
						_betterExp = true;
				}
			}
			catch
			{}
		}

		public static void Init()
		{
			lock (typeof(SilverSimForm))
			{
				if (simpleton == null)
					simpleton = new SilverSimForm();
			}
		}

		private void doBrowserSizeThings()
		{
			browser.Width = this.ClientSize.Width + 4;
			browser.Height = this.ClientSize.Height + 4;
		}

		public static void ShowSim(string xap, string simPath, bool allowMinimize)
		{
			Init();

			simpleton.MinimizeBox = allowMinimize;
			simpleton.showSim(xap, simPath);
		}

		private static bool _Testing
		{
			// True when the SilverlightTesting environment variable is "true", with case ignored.
			get { return string.Compare(Environment.GetEnvironmentVariable("SilverlightTesting"), "true", true) == 0; }
		}

		private void showSim(string xap, string simPath)
		{
			this.xapPath = xap;
			this.simPath = simPath;

			if (_betterExp)
			{
				string html = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ie8zoom.html");
				browser.Navigate("file:///" + html);
			}
			else
				navigateToSim();

			// Blocks until elementFinder sets DialogResult or the user's close goes through.
			_ = this.ShowDialog();
		}

		private void browser_DocumentCompleted(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
		{
			// Navigates to the sim only after the intermediate page has finished loading.
			if (e.uRL != null && e.uRL.ToString().ToLower().Contains("ie8zoom.html"))
				navigateToSim();
		}

		private void navigateToSim()
		{
			timeout = false;

			string url = "file:///" + Path.GetDirectoryName(this.simPath) + "\\xsimengine.html?simpackage=" + this.xapPath + "&simfile=" + Path.GetFileName(this.simPath);
			if (_Testing)
				url += "&testing=true";

			browser.Navigate(url);

			// A fresh id for each navigation makes callbacks from an earlier timer return without
			// doing anything.
			_timerID = Guid.NewGuid();

			// First fires after one second and then every second, on a thread-pool thread.
			timer = new System.Threading.Timer(new TimerCallback(checkForSimResponse), _timerID, 1000, 1000);
		}

		public static ViewerResponse ViewerResponse
		{
			get { return _response; }
		}

		private void checkForSimResponse(object data)
		{
			if (_timerID != (Guid)data)
				return;

			// Invoke runs the DOM check on the UI thread that owns the browser control.
			this.Invoke(new ThreadStart(elementFinder));
		}

		private void SilverSimForm_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// timeout is true only after a response was read, and then the close goes through.
			if (!timeout)
			{
				try
				{
					HTMLDocument doc = ((HTMLDocument)browser.Document);
					((HTMLWindow2Class)doc.Script).execScript("if (control != null) control.Content.XSimEngine.DoDone();", "JScript");
					// The close is cancelled while the page finishes. If the script call throws,
					// polling stops, _response is cleared and the close goes ahead.
					e.Cancel = true;
				}
				catch
				{
					if (timer != null)
						timer.Dispose();
					_timerID = Guid.Empty;
					_response = null;
				}
			}
		}

		private void SilverSimForm_Shown(object sender, System.EventArgs e)
		{
			WindowState = FormWindowState.Maximized;
		}

		private void SilverSimForm_SizeChanged(object sender, System.EventArgs e)
		{
			this.doBrowserSizeThings();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SilverSimForm));
			this.browser = new AxSHDocVw.AxWebBrowser();
			((System.ComponentModel.ISupportInitialize)(this.browser)).BeginInit();
			this.SuspendLayout();
			// 
			// browser
			// 
			this.browser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.browser.Enabled = true;
			this.browser.Location = new System.Drawing.Point(-2, -2);
			this.browser.Margin = new System.Windows.Forms.Padding(0);
			this.browser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("browser.OcxState")));
			this.browser.Size = new System.Drawing.Size(798, 566);
			this.browser.TabIndex = 0;
			this.browser.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.browser_DocumentCompleted);
			// 
			// SilverSimForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(784, 562);
			this.Controls.Add(this.browser);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SilverSimForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LabSim - Simulation Viewer";
			this.SizeChanged += new System.EventHandler(this.SilverSimForm_SizeChanged);
			this.Shown += new System.EventHandler(this.SilverSimForm_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SilverSimForm_Closing);
			((System.ComponentModel.ISupportInitialize)(this.browser)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Reads the "content" attribute of the viewerResponse element. When it is not empty,
		/// polling stops, the text is HTML-decoded, each literal "{\r\n}" sequence is turned into a
		/// real line break, and setting DialogResult closes the dialog.
		/// </summary>
		private void elementFinder()
		{
			if (browser.Document != null)
			{
				HTMLDocument doc = ((HTMLDocument)browser.Document);
				IHTMLElement lve = doc.getElementById("viewerResponse");
				if (lve != null)
				{
					object content = lve.getAttribute("content", 0);
					if (content != null)
					{
						string element = content.ToString();

						if (!string.IsNullOrEmpty(element))
						{
							timer.Dispose();
							_timerID = Guid.Empty;

							element = HttpUtility.HtmlDecode(element).Replace("{\\r\\n}", "\r\n");
							_response = new ViewerResponse(element);

							timeout = true;
							DialogResult = DialogResult.OK;
						}
					}
				}
			}
		}
	}
}
