using System;
using System.Runtime.InteropServices;

namespace Allador.Util
{
	public static class WindowUtil
	{
		[DllImport("user32.dll")]
		private static extern IntPtr GetForegroundWindow();

		[DllImport("user32.dll")]
		private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

		[DllImport("user32.dll")]
		private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern bool BringWindowToTop(IntPtr hWnd);

		/// <summary>
		/// Brings another process's window to the front. Windows lets only the thread that owns
		/// the foreground window hand it on, so this thread's input is joined to that thread's
		/// for the switch.
		/// </summary>
		public static void ForceForegroundWindow(IntPtr hWnd)
		{
			uint foregroundThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
			uint thisThread = ValroDex.PInvoke.Kernel32.GetCurrentThreadId();
			if (foregroundThread != thisThread)
			{
				AttachThreadInput(thisThread, foregroundThread, true);
				BringWindowToTop(hWnd);
				SetForegroundWindow(hWnd);
				AttachThreadInput(thisThread, foregroundThread, false);
			}
			else
			{
				BringWindowToTop(hWnd);
				SetForegroundWindow(hWnd);
			}
		}
	}
}
