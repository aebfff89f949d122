// Stand-in for Interop.SHDocVw, the interop of the Internet Explorer browser control (Microsoft Internet Controls).
// Callers only hold the browser's IWebBrowser2 interface and hand it on, so it declares no members; it carries the
// browser's interface id, so that the browser control's native object casts to it where the real browser runs.
using System.Runtime.InteropServices;

namespace SHDocVw
{
	[ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
	public interface IWebBrowser2
	{
	}
}
