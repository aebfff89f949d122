using System;
using System.Runtime.InteropServices;

namespace ValroDex.PInvoke
{
	/// <summary>
	/// Header of the information carried by a WM_NOTIFY message.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NMHDR
	{
		public IntPtr hwndFrom;
		public IntPtr idFrom;
		public int code;
	}
}
