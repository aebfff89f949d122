using System;
using System.Runtime.InteropServices;

namespace ValroDex.PInvoke
{
	/// <summary>
	/// Kernel entry points for pipes, processes, handles, file mappings and mutexes. Handles are
	/// passed as 32-bit values in places (CreateFileMapping's file handle), as the callers expect.
	/// </summary>
	public class Kernel32
	{
		private Kernel32()
		{
		}

		/// <summary>
		/// WaitForSingleObject here takes an int, so pass unchecked((int)INFINITE), which is -1.
		/// </summary>
		public static readonly uint INFINITE = 0xFFFFFFFF;

		/// <summary>
		/// Unicode matches CreateProcess, which is declared Unicode as well.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct STARTUPINFO
		{
			/// <summary>
			/// Must be set to Marshal.SizeOf(typeof(STARTUPINFO)) before calling CreateProcess.
			/// </summary>
			public int cb;
			public string lpReserved;
			public string lpDesktop;
			public string lpTitle;
			public int dwX;
			public int dwY;
			public int dwXSize;
			public int dwYSize;
			public int dwXCountChars;
			public int dwYCountChars;
			public int dwFillAttribute;
			public int dwFlags;
			public short wShowWindow;
			public short cbReserved2;
			public IntPtr lpReserved2;
			public IntPtr hStdInput;
			public IntPtr hStdOutput;
			public IntPtr hStdError;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PROCESS_INFORMATION
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int dwProcessId;
			public int dwThreadId;
		}

		/// <summary>
		/// nSize 0 selects the default buffer size. A null lpPipeAttributes makes both handles
		/// non-inheritable.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CreatePipe(out IntPtr hReadPipe, out IntPtr hWritePipe, IntPtr lpPipeAttributes, uint nSize);

		/// <summary>
		/// lpBuffer must hold at least nNumberOfBytesToRead bytes. Fewer bytes than asked may be
		/// read.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// On success both handles in PROCESS_INFORMATION belong to the caller and must be closed
		/// with CloseHandle.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool CreateProcess(string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, ref PROCESS_INFORMATION lpProcessInformation);

		/// <summary>
		/// Returns IntPtr.Zero on failure.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

		/// <summary>
		/// lpTargetHandle is valid in the target process, not necessarily in this one.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, IntPtr hSourceHandle, IntPtr hTargetProcessHandle, out IntPtr lpTargetHandle, uint dwDesiredAccess, bool bInheritHandle, uint dwOptions);

		[DllImport("kernel32.dll")]
		public static extern uint GetCurrentProcessId();

		[DllImport("kernel32.dll")]
		public static extern uint GetCurrentThreadId();

		/// <summary>
		/// Passing 0xFFFFFFFF as hFile backs the mapping with the paging file rather than a file.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateFileMapping(uint hFile, IntPtr lpAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

		/// <summary>
		/// For an existing named mutex this returns a handle to it, and GetLastWin32Error gives
		/// 183, ERROR_ALREADY_EXISTS.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

		/// <summary>
		/// Returns 0 when signalled, 0x80 when a mutex was abandoned, 0x102 on timeout and -1 on
		/// failure.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);

		/// <summary>
		/// Fails unless the calling thread owns the mutex.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ReleaseMutex(IntPtr hMutex);
	}
}
