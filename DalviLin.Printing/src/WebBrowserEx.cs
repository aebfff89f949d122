/*
 * Extends the Windows Forms WebBrowser so a page can be printed with custom header and footer
 * text. The native IWebBrowser2 is captured when the ActiveX control attaches and dropped when it
 * detaches. If printing with the header and footer throws, the standard print dialog is shown
 * instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalviLin.Printing
{
	public class WebBrowserEx : WebBrowser
	{
		/// <summary>
		/// Set only while the native control is attached.
		/// </summary>
		internal SHDocVw.IWebBrowser2 _webBrowser2 = null;
		
		public WebBrowserEx()
		{
		}

		#region WebBrowser methods

		protected override void AttachInterfaces(object nativeActiveXObject)
		{
			base.AttachInterfaces(nativeActiveXObject);
			this._webBrowser2 = (SHDocVw.IWebBrowser2)nativeActiveXObject;
		}

		protected override void DetachInterfaces()
		{
			base.DetachInterfaces();
			this._webBrowser2 = null;
		}
		
		#endregion
		
		public void ShowPrintDialog(string header, string footer)
		{
			try
			{
				this.PrintWithHeaderAndFooter(header, footer);
			}
			catch (Exception)
			{
				base.ShowPrintDialog();
			}
		}
		
		private void PrintWithHeaderAndFooter(string headerText, string footerText)
		{
			IntPtr iweb2 = Marshal.GetComInterfaceForObject(this._webBrowser2, typeof(SHDocVw.IWebBrowser2));
			// A null header or footer is passed as an empty string.
			IEPrinting.PrintHelper.Print(iweb2, headerText ?? "", footerText ?? "");
		}
	}
}
