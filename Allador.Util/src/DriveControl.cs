using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Allador.Util
{
	public static class DriveControl
	{
		internal const uint IOCTL_STORAGE_EJECTION_CONTROL = 0x002D0940;
		#region Kernel32 API consts... (might be in some PInvoke pack)

		/// <summary>
		/// Flags that specify the access rights to a file or directory.
		/// </summary>
		[Flags]
		private enum FileAccess : uint
		{
			GenericRead = 0x80000000,
			GenericWrite = 0x40000000,
			GenericExecute = 0x20000000,
			GenericAll = 0x10000000,
		}
		/// <summary>
		/// Flags for the kernel32 API CreateFile method
		/// </summary>
		[Flags]
		private enum FileShare : uint
		{
			FileNoShare = 0U,
			/// <summary>
			/// Allows subsequent open operations on an object to request read access.
			/// </summary>
			FileShareRead = 0x00000001,
			/// <summary>
			/// Allows subsequent open operations on an object to request write access.
			/// </summary>
			FileShareWrite = 0x00000002,
			/// <summary>
			/// Allows subsequent open operations on an object to request delete access.
			/// </summary>
			FileShareDelete = 0x00000004,
		}
		/// <summary>
		/// Summary of the various file access attributes
		/// </summary>
		[Flags]
		private enum FileAttribute : uint
		{
			Readonly = 0x00000001,
			Hidden = 0x00000002,
			System = 0x00000004,
			Directory = 0x00000010,
			Archive = 0x00000020,
			Device = 0x00000040,
			Normal = 0x00000080,
			Temporary = 0x00000100,
			SparseFile = 0x00000200,
			ReparsePoint = 0x00000400,
			Compressed = 0x00000800,
			Offline = 0x00001000,
			DontIndex = 0x00002000,
			Encrypted = 0x00004000,
			Write_Through = 0x80000000,
			Overlapped = 0x40000000,
			NoBuffering = 0x20000000,
			RandomAccess = 0x10000000,
			SequentialScan = 0x08000000,
			DeleteOnClose = 0x04000000,
			BackupSemantics = 0x02000000,
			PosixSemantics = 0x01000000,
			OpenReparsePoint = 0x00200000,
			OpenNoRecall = 0x00100000,
			FirstPipeInstance = 0x00080000
		}

		#endregion
		#region Kernel32 API Calls...

		/// <summary>
		/// Kernel32 CreateFile API call.
		/// See MSDN for details.
		/// </summary>
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr CreateFile (
		  string fileName,
		  [MarshalAs(UnmanagedType.U4)]
			FileAccess dwDesiredAccess,
		  [MarshalAs(UnmanagedType.U4)]
			FileShare dwShareMode,
		  IntPtr securityAttributes,
		  [MarshalAs(UnmanagedType.U4)]
		  System.IO.FileMode dwCreationDisposition,
		  int flags,
		  IntPtr hTemplate);
		/// <summary>
		/// Kernel32 DeviceIoControl API call.
		/// See MSDN for details.
		/// </summary>
		[DllImport ("kernel32.dll", ExactSpelling = true, SetLastError = true, CharSet=CharSet.Auto)]
		private static extern bool DeviceIoControl (
			IntPtr hDevice,
			uint dwIoControlCode,
			IntPtr lpInBuffer,
			uint nInBufferSize,
			IntPtr lpOutBuffer,
			uint nOutBufferSize,
			out uint lpBytesReturned,
			IntPtr lpOverlapped);
		#endregion
		public static IntPtr LockDrive(string driveRoot)
		{
			// Get a Handle to the Volume            
			IntPtr hDrive = CreateFile("\\\\.\\" + driveRoot, 0, FileShare.FileShareRead, IntPtr.Zero, System.IO.FileMode.Open, 0, IntPtr.Zero);

			// Prevent the media from being ejected            
			uint lpBytesReturned;
			Lock l = new Lock();
			l.bLock = true;
			IntPtr lockPointer = Marshal.AllocHGlobal(Marshal.SizeOf(l));
			Marshal.StructureToPtr(l, lockPointer, true);

			DeviceIoControl (hDrive, IOCTL_STORAGE_EJECTION_CONTROL, lockPointer, (uint) (Marshal.SizeOf(l)),
								IntPtr.Zero, 0, out lpBytesReturned, IntPtr.Zero);

			Marshal.FreeHGlobal(lockPointer);

			return hDrive;
		}

		public static void UnlockDrive(IntPtr hDrive)
		{
			// Allow the media to be ejected again
			uint lpBytesReturned;
			Lock l = new Lock();
			l.bLock = false;
			IntPtr lockPointer = Marshal.AllocHGlobal(Marshal.SizeOf(l));
			Marshal.StructureToPtr(l, lockPointer, true);

			DeviceIoControl (hDrive, IOCTL_STORAGE_EJECTION_CONTROL, lockPointer, (uint) (Marshal.SizeOf(l)),
				IntPtr.Zero, 0, out lpBytesReturned, IntPtr.Zero);

			Marshal.FreeHGlobal(lockPointer);
		}

		private struct Lock
		{
			public bool bLock;
		}
	}
}
