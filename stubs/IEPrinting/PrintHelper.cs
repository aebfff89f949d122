// Stand-in for IEPrinting, the helper that prints the page of an Internet Explorer browser control with a page header
// and footer. It asks the browser itself to print through its automation interface: the print command with the print
// dialog, given the header and footer as its input. A browser that refuses throws, and the caller prints without them.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IEPrinting
{
	public static class PrintHelper
	{
		private const int OLECMDID_PRINT = 6;
		private const int OLECMDEXECOPT_PROMPTUSER = 1;

		public static void Print(IntPtr webBrowser2, string header, string footer)
		{
			object browser = Marshal.GetObjectForIUnknown(webBrowser2);
			browser.GetType().InvokeMember("ExecWB", BindingFlags.InvokeMethod, null, browser,
				new object[] { OLECMDID_PRINT, OLECMDEXECOPT_PROMPTUSER, new object[] { header, footer }, null });
		}
	}
}
