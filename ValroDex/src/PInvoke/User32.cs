using System;
using System.Runtime.InteropServices;

namespace ValroDex.PInvoke
{
	/// <summary>
	/// Window enumeration and message posting.
	/// </summary>
	public class User32
	{
		private User32()
		{
		}

		public const uint WM_DESTROY = 0x0002;
		public const uint WM_CLOSE = 0x0010;
		public const uint WM_QUIT = 0x0012;

		/// <summary>
		/// Return false to stop the enumeration early.
		/// </summary>
		public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

		/// <summary>
		/// Returns false when the thread has no windows or the callback stopped the enumeration.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

		/// <summary>
		/// Queues the message and returns at once, without waiting for the window to process it.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
	}
}
