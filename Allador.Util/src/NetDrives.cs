using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Allador.Util
{
	public class NetDrives
	{
		// NETRESOURCE structure
		private struct NETRESOURCE
		{
			public int dwScope;
			public int dwType;
			public int dwDisplayType;
			public int dwUsage;
			public string lpLocalName;
			public string lpRemoteName;
			public string lpComment;
			public string lpProvider;
		}

		/// <summary>
		/// Requests the remote connection information of a path.
		/// </summary>
		const int REMOTE_NAME_INFO_LEVEL = 0x00000002;

		/// <summary>
		/// The supplied buffer is too small for the requested information.
		/// </summary>
		const int ERROR_BUFFER_OVERFLOW = 234;

		/// <summary>
		/// The function has completed successfully.
		/// </summary>
		const int NO_ERROR = 0;

		/// <summary>
		/// Requests the universal naming convention (UNC) name of a path.
		/// </summary>
		const int UNIVERSAL_NAME_INFO_LEVEL = 0x00000001;

		/// <summary>
		/// Resolves a local path on a mapped drive to its network name.
		/// </summary>
		[DllImport("mpr.dll", EntryPoint = "WNetGetUniversalNameW", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U4)]
		private static extern int WNetGetUniversalNameW(
			[MarshalAs(UnmanagedType.LPWStr)]
			string localPath,
			[MarshalAs(UnmanagedType.U4)]
			int infoLevel,
			IntPtr pBuffer,
			[MarshalAs(UnmanagedType.U4)]
			ref int pBufferSize);

		/// <summary>
		/// Connects a local device to a network resource.
		/// </summary>
		[DllImport("mpr.dll")]
		private static extern int WNetAddConnection2A(ref NETRESOURCE lpNetResource, string lpPassword, string lpUserName, int dwFlags);

		/// <summary>
		/// Describes the network path of a mapped network drive.
		/// </summary>
		public static RemoteNameInfo GetNetDriveInfo(string localPath)
		{
			// Return info to the caller
			RemoteNameInfo rni;

			// Pointer for native memory
			IntPtr pBufferNative = IntPtr.Zero;

			try
			{
				// Start off with size 0
				int bufferSize = 0;

				// First let's ask how much space we need...
				int res = WNetGetUniversalNameW(localPath, REMOTE_NAME_INFO_LEVEL, (IntPtr)IntPtr.Size, ref bufferSize);

				// ERROR_BUFFER_OVERFLOW?
				if ( res != ERROR_BUFFER_OVERFLOW )
				{
					// Something wrong, this should always pass
					throw new Win32Exception();
				}

				// Allocate native memory
				pBufferNative = Marshal.AllocCoTaskMem(bufferSize);

				// Get the remote name information
				res = WNetGetUniversalNameW(localPath, REMOTE_NAME_INFO_LEVEL, pBufferNative, ref bufferSize);

				// SUCCESS?
				if ( res != NO_ERROR )
				{
					// Something wrong
					throw new Win32Exception();
				}

				// Create struct straight from native
				UNIVERSAL_NAME_INFO __unc = (UNIVERSAL_NAME_INFO)Marshal.PtrToStructure(pBufferNative, typeof(UNIVERSAL_NAME_INFO));

				// Connection name
				rni.connectionName = Marshal.PtrToStringAuto(__unc.mapDrive);
				// Remaining path outside of connection
				rni.remainingPath = Marshal.PtrToStringAuto(__unc.driveRest);
				// UNC path
				rni.universalName = Marshal.PtrToStringAuto(__unc.UniversalName);

				// Ok!
				return rni;
			}
			finally
			{
				Marshal.FreeCoTaskMem(pBufferNative);
			}
		}

		/// <summary>
		/// Map network drive
		/// </summary>
		public static void MapDrive(string driveLetter, string shareName, string username = null, string password = null)
		{
			NETRESOURCE nr = new NETRESOURCE();

			nr.dwScope = 2;
			nr.dwType = 1;
			nr.dwDisplayType = 3;
			nr.dwUsage = 1;
			nr.lpRemoteName = shareName;
			if ( !driveLetter.EndsWith(":") ) driveLetter += ":";

			nr.lpLocalName = driveLetter;

			int options = 0;

			// Set up some validation in case you don't pass in a domain (some user groups don't allow blank usernames and passwords
			if ( username == "" )
			{
				username = null;
			}

			if ( password == "" )
			{
				password = null;
			}


			int ret = WNetAddConnection2A(ref nr, password, username, options);

			// Success?
			if ( ret > 0 )
			{
				// Something wrong
				throw new Win32Exception(ret);
			}
		}
	}
}
