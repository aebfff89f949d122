using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Lorlaria.Data;

namespace Lorlaria.Interop
{
	/// <summary>
	/// Runs an exam player on a thread-pool thread and hands its score to a callback on that same
	/// thread, never on the caller's thread.
	/// </summary>
	public class ExamLauncher
	{
		private delegate void LaunchDelegate(
			DalviLin.Data.User candidate,
			Exam exam,
			Guid? sessionId,
			bool disablePrintQuestions,
			bool doDebug,
			ExamCompleteCallback callback);

		public static void Launch(
			DalviLin.Data.User candidate,
			Exam exam,
			bool disablePrintQuestions,
			bool doDebug,
			ExamCompleteCallback callback)
		{
			LaunchDelegate callLaunch = new LaunchDelegate(DoExecute);
			callLaunch.BeginInvoke(candidate, exam, null, disablePrintQuestions, doDebug, callback, EndLaunch, callLaunch);
		}

		/// <summary>
		/// Session launches always disable printing questions. They use debug mode only when a
		/// debugger is attached, and debug mode skips the secure desktop.
		/// </summary>
		public static void LaunchSession(
			DalviLin.Data.User candidate,
			Exam exam,
			Guid sessionId,
			ExamCompleteCallback callback)
		{
			LaunchDelegate callLaunch = new LaunchDelegate(DoExecute);
			IAsyncResult ar = callLaunch.BeginInvoke(candidate, exam, sessionId, true, Debugger.IsAttached, callback, EndLaunch, callLaunch);
		}

		/// <summary>
		/// EndInvoke completes the asynchronous call. Any exception from DoExecute, including one
		/// thrown by the callback, is discarded here.
		/// </summary>
		private static void EndLaunch(IAsyncResult ar)
		{
			if (ar.IsCompleted)
			{
				try
				{
					((LaunchDelegate)ar.AsyncState).EndInvoke(ar);
				}
				catch
				{
				}
			}
		}

		private static void DoExecute(
			DalviLin.Data.User candidate,
			Exam exam,
			Guid? sessionId,
			bool disablePrintQuestions,
			bool doDebug,
			ExamCompleteCallback callback)
		{
			// The channel exists before the player starts and stays open until after the callback
			// has run, so objects the player sends can be read once it exits.
			using (Allador.Util.InterProc interProc = new Allador.Util.InterProc(StringTable.GetString(0), 1024u))
			{
				try
				{
					string pLauncher = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), StringTable.GetString(1));
					string cmdLine = string.Format(StringTable.GetString(2), candidate.ID, exam.Filename, sessionId.HasValue ? sessionId.Value.ToString() : StringTable.GetString(3), disablePrintQuestions, doDebug, exam.Title);
					if (sessionId.HasValue) cmdLine += StringTable.GetString(4);

					// BeginUpdate and EndUpdate bracket the whole player run, and EndUpdate runs
					// even when starting the player fails.
					DalviLin.Data.DataClientQueue.BeginUpdate();
					try
					{
						// Code that locks the same LocalDB instance waits while the connection is
						// closed. The finally block reopens it however the run ends.
						lock (DalviLin.Data.LocalDB.Current)
						{
							try
							{
								DalviLin.Data.LocalDB.Current.CloseConnection();

								// Only proctored exams outside debug mode run on the isolated
								// desktop.
								if (exam.ExamType == ExamType.PROCTORED && !doDebug)
								{
									SecureDesktop.StartSecureDesktop();
									try
									{
										Process proc = SecureDesktop.CreateProcessInDesktop(StringTable.GetString(5) + pLauncher + StringTable.GetString(6) + cmdLine);
										// A null process means CreateProcess failed, so nothing is
										// awaited and the desktop is torn down at once.
										if(proc != null)
											proc.WaitForExit();
									}
									finally
									{
										// In finally so the user is always switched back from the
										// secure desktop, even if the player fails to start.
										SecureDesktop.StopSecureDesktop();
									}
								}
								else
								{
									// Process.Start can return null when no new process is
									// started, and then nothing is awaited.
									Process proc = Process.Start(pLauncher, cmdLine);
									if(proc != null)
										proc.WaitForExit();
								}
							}
							finally
							{
								DalviLin.Data.LocalDB.Current.OpenConnection();
							}
						}
					}
					finally
					{
						DalviLin.Data.DataClientQueue.EndUpdate();
					}
				}
				catch
				{
				}

				// Launch errors were swallowed above, so received objects are still read.
				ReturnScores(interProc.ReceiveObjects(typeof(ExamScore)), callback);
			}
		}

		/// <summary>
		/// The callback runs once per ExamScore, or once with null when none arrived.
		/// </summary>
		internal static void ReturnScores(object[] receivedObjects, ExamCompleteCallback callback)
		{
			bool invokedCallback = false;

			if (receivedObjects != null)
			{
				foreach (object o in receivedObjects)
				{
					// Received objects of any other type are ignored.
					if (o is ExamScore)
					{
						if (callback != null)
						{
							callback((ExamScore)o);
							invokedCallback = true;
						}
					}
				}
			}

			if (!invokedCallback)
			{
				if (callback != null)
					callback(null);
			}
		}
	}

	/// <summary>
	/// The desktop handle and helper process live in static fields, so only one secure desktop can
	/// be active at a time. Start and Stop must be paired.
	/// </summary>
	public class SecureDesktop
	{
		internal const string DesktopName = "EXAMSHELL.SECURE.DTOP";
		internal const int CreateFlags = 32;
		internal const long CreateWindowAccess = 2L;
		internal const long EnumerateAccess = 64L;
		internal const long WriteObjectsAccess = 128L;
		internal const long SwitchDesktopAccess = 256L;

		internal const long CreateMenuAccess = 4L;
		internal const long HookControlAccess = 8L;

		internal const long ReadObjectsAccess = 1L;
		internal const long JournalRecordAccess = 16L;
		internal const long JournalPlaybackAccess = 32L;
		/// <summary>
		/// The OR of the nine access bits above, 1 + 2 + 4 + ... + 256 = 511.
		/// </summary>
		internal const long AllAccess = 511L;

		internal static IntPtr DesktopHandle;
		internal static Process SecureProcess;
		
		/// <summary>
		/// Specifies the window station, desktop, standard handles, and appearance of the main window for a process at creation time. 
		/// This structure is used with the CreateProcess and CreateProcessAsUser functions. 
		/// </summary>
		public struct STARTUPINFO 
		{
			/// <summary>
			/// The size of the structure, in bytes. 
			/// This member must be set to sizeof(STARTUPINFO). 
			/// </summary>
			public int cb;
			/// <summary>
			/// Reserved; must be NULL. 
			/// </summary>
			public IntPtr lpReserved;
			/// <summary>
			/// The name of the desktop, or the name of both the desktop and window station for this process. A backslash in the string indicates that the string includes both desktop and window station names. For more information, see Thread Connection to a Desktop. 
			/// </summary>
			public IntPtr lpDesktop;
			/// <summary>
			/// For console processes, this is the title displayed in the title bar if a new console window is created. If NULL, the name of the executable file is used as the window title instead. This parameter must be NULL for GUI or console processes that do not create a new console window. 
			/// </summary>
			public IntPtr lpTitle;
			/// <summary>
			/// If dwFlags specifies STARTF_USEPOSITION, this member is the x offset of the upper left corner of a window if a new window is created, in pixels. Otherwise, this member is ignored.
			/// The offset is from the upper left corner of the screen. For GUI processes, the specified position is used the first time the new process calls CreateWindow to create an overlapped window if the x parameter of CreateWindow is CW_USEDEFAULT.
			/// </summary>
			public int dwX;
			/// <summary>
			/// If dwFlags specifies STARTF_USEPOSITION, this member is the y offset of the upper left corner of a window if a new window is created, in pixels. 
			/// Otherwise, this member is ignored. The offset is from the upper left corner of the screen. For GUI processes, the specified position is used the first time the new process calls CreateWindow to create an overlapped window if the y parameter of CreateWindow is CW_USEDEFAULT. 
			/// </summary>
			public int dwY;
			/// <summary>
			/// If dwFlags specifies STARTF_USESIZE, this member is the width of the window if a new window is created, in pixels. Otherwise, this member is ignored. 
			/// For GUI processes, this is used only the first time the new process calls CreateWindow to create an overlapped window if the nWidth parameter of CreateWindow is CW_USEDEFAULT. 
			/// </summary>
			public int dwXSize;
			/// <summary>
			/// If dwFlags specifies STARTF_USESIZE, this member is the height of the window if a new window is created, in pixels. 
			/// Otherwise, this member is ignored. For GUI processes, this is used only the first time the new process calls CreateWindow to create an overlapped window if the nHeight parameter of CreateWindow is CW_USEDEFAULT.
			/// </summary>
			public int dwYSize;
			/// <summary>
			/// If dwFlags specifies STARTF_USECOUNTCHARS, if a new console window is created in a console process, this member specifies the screen buffer width, in character columns. Otherwise, this member is ignored.
			/// </summary>
			public int dwXCountChars;
			/// <summary>
			/// If dwFlags specifies STARTF_USECOUNTCHARS, if a new console window is created in a console process, this member specifies the screen buffer height, in character rows. Otherwise, this member is ignored.
			/// </summary>
			public int dwYCountChars;
			/// <summary>
			/// If dwFlags specifies STARTF_USEFILLATTRIBUTE, this member is the initial text and background colors if a new console window is created in a console application. These values are otherwise ignored. 
			/// The low byte contains the foreground text color, and the high byte contains the background color.
			/// </summary>
			public int dwFillAttribute;
			/// <summary>
			/// A bitfield that determines whether certain STARTUPINFO members are used when the process creates a window. 
			/// </summary>
			public int dwFlags;
			/// <summary>
			/// If dwFlags specifies STARTF_USESHOWWINDOW, this member can be any of the values that can be specified in the nCmdShow parameter for the ShowWindow function, 
			/// except for SW_SHOWDEFAULT. Otherwise, this member is ignored.
			/// </summary>
			public short wShowWindow;
			/// <summary>
			/// Reserved for use by the C Run-time Library; must be zero 
			/// </summary>
			public short cbReserved2;
			/// <summary>
			/// Reserved for use by the C Run-time Library; must be NULL. 
			/// </summary>
			public IntPtr lpReserved2;
			/// <summary>
			/// If dwFlags specifies STARTF_USESTDHANDLES, this member is the standard input handle for the process. Otherwise, this member is ignored and the default is the keyboard buffer. 
			/// </summary>
			public IntPtr hStdInput;
			/// <summary>
			/// If dwFlags specifies STARTF_USESTDHANDLES, this member is the standard output handle for the process. Otherwise, this member is ignored and the default is the active console handle. 
			/// </summary>
			public IntPtr hStdOutput;
			/// <summary>
			/// If dwFlags specifies STARTF_USESTDHANDLES, this member is the standard error handle for the process. Otherwise, this member is ignored and the default is the active console handle.
			/// </summary>
			public IntPtr hStdError;
		}

		/// <summary>
		/// The PROCESS_INFORMATION structure contains information about a newly created process and its primary thread. It is used with the CreateProcess, CreateProcessAsUser, CreateProcessWithLogonW, or CreateProcessWithTokenW function. 
		/// </summary>
		public struct PROCESS_INFORMATION 
		{
			/// <summary>
			/// A handle of the newly created process. 
			/// </summary>
			public IntPtr hProcess;
			/// <summary>
			/// A handle to the primary thread. 
			/// Use the CloseHandle function to close the handle. 
			/// </summary>
			public IntPtr hThread;
			/// <summary>
			/// A value that can be used to identify the process. 
			/// </summary>
			public int dwProcessId;
			/// <summary>
			/// A value that may be used to identify the thread. 
			/// Thread identifiers and thread handles can be reused after they are closed, so it is possible for thread IDs and thread handles to be equal (although an ID and a handle that represent different threads cannot have equal values).
			/// </summary>
			public int dwThreadId;
		}

		/// <summary>
		/// Creates a new process and its primary thread. The new process runs in the security context of the calling process.
		/// </summary>
		/// <param name="lpApplicationName">The name of the module to be executed.</param>
		/// <param name="lpCommandLine">The command line to be executed.</param>
		/// <param name="lpProcessAttributes">A pointer to a SECURITY_ATTRIBUTES structure that specifies a security descriptor for the new process object and determines whether child processes can inherit the returned handle to the process.</param>
		/// <param name="lpThreadAttributes">A pointer to a SECURITY_ATTRIBUTES structure that specifies a security descriptor for the new thread object and determines whether child processes can inherit the returned handle to the thread.</param>
		/// <param name="bInheritHandles">If set to TRUE, each inheritable open handle in the calling process is inherited by the new process. If set to FALSE, the handles are not inherited.</param>
		/// <param name="dwCreationFlags">The flags that control the priority class and the creation of the process.</param>
		/// <param name="lpEnvironment">A pointer to the environment block for the new process.</param>
		/// <param name="lpCurrentDirectory">The full path to the current directory for the process.</param>
		/// <param name="lpStartupInfo">A STARTUPINFO structure used with the CreateProcess and CreateProcessAsUser functions.</param>
		/// <param name="lpProcessInformation">A PROCESS_INFORMATION structure used with the CreateProcess and CreateProcessAsUser functions.</param>
		[DllImport("kernel32.dll")]
		[return : MarshalAs(UnmanagedType.Bool)]
		static extern bool CreateProcess(
			string lpApplicationName, 
			string lpCommandLine, 
			IntPtr lpProcessAttributes, 
			IntPtr lpThreadAttributes, 
			[MarshalAs(UnmanagedType.Bool)]
			bool bInheritHandles, 
			int dwCreationFlags, 
			IntPtr lpEnvironment, 
			string lpCurrentDirectory, 
			ref STARTUPINFO lpStartupInfo, 
			ref PROCESS_INFORMATION lpProcessInformation
		);

		[DllImport("user32.dll")]
		static extern IntPtr CreateDesktop(
			[In()]
			string lpszDesktop,
			IntPtr lpszDevice,
			IntPtr pDevmode,
			int dwFlags,
			uint dwDesiredAccess,
			IntPtr lpSecurityAttributes);

		[DllImport("user32.dll")]
		static extern bool CloseDesktop(IntPtr hDesktop);

		[DllImport("user32.dll")]
		static extern IntPtr OpenDesktop([In()]string lpszDesktop, int dwFlags, bool fInherit, uint dwDesiredAccess);

		[DllImport("user32.dll")]
		static extern bool SwitchDesktop(IntPtr hDesktop);

		public static void StartSecureDesktop()
		{
			// An existing desktop of that name is reused, and a new one is created only when
			// opening fails.
			DesktopHandle = OpenDesktop(StringTable.GetString(7), 0, true, (uint)AllAccess);
			if (DesktopHandle == IntPtr.Zero) // no desktop yet
				DesktopHandle = CreateDesktop(StringTable.GetString(7), IntPtr.Zero, IntPtr.Zero, 0, (uint)AllAccess, IntPtr.Zero);

			string pMouseHelper = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), StringTable.GetString(8));

			// The helper starts only if the file exists in the system folder, and it starts with
			// its window hidden.
			if(File.Exists(pMouseHelper))
				SecureProcess = CreateProcessInDesktop(pMouseHelper, true);

			// The switch comes last, after the helper has been started on the new desktop.
			SwitchDesktop(DesktopHandle);
		}

		public static void StopSecureDesktop()
		{
			// The input desktop is switched back to the default one before the secure desktop
			// handle is closed.
			IntPtr hDefaultDesktop = OpenDesktop(StringTable.GetString(9), 0, false, (uint)AllAccess);
			SwitchDesktop(hDefaultDesktop);
			// Process.Close releases the component's resources but does not end the helper
			// process.
			if (SecureProcess != null)
				SecureProcess.Close();

			CloseDesktop(DesktopHandle);
			DesktopHandle = IntPtr.Zero;
		}

		public static Process CreateProcessInDesktop(string commandLine)
		{
			return CreateProcessInDesktop(commandLine, false);
		}

		/// <summary>
		/// Throws if no secure desktop is open. The unmanaged desktop name is freed in finally
		/// whether or not the process starts.
		/// </summary>
		private static Process CreateProcessInDesktop(string commandLine, bool showWindow)
		{
			if (DesktopHandle == IntPtr.Zero)
				throw new Exception(StringTable.GetString(10));

			STARTUPINFO si = new STARTUPINFO();
			// CreateProcess requires cb to hold the structure size.
			si.cb = Marshal.SizeOf(si);
			si.lpDesktop = Marshal.StringToHGlobalAnsi(StringTable.GetString(7));
			if (showWindow)
			{
				si.wShowWindow = 0;
				si.dwFlags = 1;
			}

			PROCESS_INFORMATION pi = new PROCESS_INFORMATION();

			try
			{
				if (CreateProcess(null, commandLine, IntPtr.Zero, IntPtr.Zero, false, CreateFlags, IntPtr.Zero, null, ref si, ref pi))
				{
					// Returns null when CreateProcess fails. GetProcessById throws
					// ArgumentException if the new process has already exited.
					return Process.GetProcessById(pi.dwProcessId);
				}

				return null;
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocAnsi(si.lpDesktop);
			}
		}
	}
}
