// Stand-in for AxInterop.SHDocVw, the ActiveX host of the Internet Explorer browser control. The framework's WebBrowser
// navigates and loads the page; this adds what callers use of the ActiveX host: the DocumentComplete event with the URL
// that was loaded, the page as mshtml's HTMLDocument, the designer's OcxState and ISupportInitialize.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxSHDocVw
{
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

	public class DWebBrowserEvents2_DocumentCompleteEvent
	{
		public object uRL;

		public DWebBrowserEvents2_DocumentCompleteEvent(object uRL)
		{
			this.uRL = uRL;
		}
	}

	public class AxWebBrowser : WebBrowser, ISupportInitialize
	{
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		public AxHost.State OcxState { get; set; }

		// The loaded page, or null before one is loaded.
		public new object Document
		{
			get { return base.Document != null ? new mshtml.HTMLDocument(base.Document) : null; }
		}

		protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
		{
			base.OnDocumentCompleted(e);
			if (this.DocumentComplete != null)
				this.DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(e.Url != null ? e.Url.ToString() : null));
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}
}
