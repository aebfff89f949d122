/*
 * Declares the comctl32 ImageList_SetOverlayImage export so managed code can call it directly.
 */
using System;
using System.Runtime.InteropServices;

namespace ValroDex.PInvoke
{
	public class ComCtl32
	{
		[DllImport("comctl32.dll", EntryPoint="ImageList_SetOverlayImage")]
		public static extern bool ImageList_SetOverlayImage( IntPtr ImageList, int Image, int Overlay );
	}
}
