/*
 * Describes a pair of anonymous pipes shared between two processes. The default constructor
 * creates both pipes. ToString writes the id, the current process id and the four handle values as
 * Key:value pairs joined by '|'. The string constructor parses that text, then duplicates each
 * nonzero handle out of the named caller process into the current one.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ValroDex.PInvoke;

namespace ValroDex.Interop
{
	public class PipeStartInfo
	{
		/// <summary>
		/// Environment variable that carries ToString()'s text to the launched process; the
		/// entry is written as name, EnvStartChar, value, EnvEndChar.
		/// </summary>
		public const string BrokerVariable = "ValroDexBroker";
		public const char EnvStartChar = '=';
		public const char EnvEndChar = '\0';

		internal Guid m_id;
		internal IntPtr m_localReadHandle;
		internal IntPtr m_remoteReadHandle;
		internal IntPtr m_remoteWriteHandle;
		internal IntPtr m_localWriteHandle;

		public PipeStartInfo()
		{
			m_id = Guid.NewGuid();
			// The first pipe pairs the remote read end with the local write end, and the second
			// pairs the local read end with the remote write end. If the first call fails, the
			// second is not made, and on any failure nothing is thrown: the last Win32 error code
			// is mailed instead.
			if(!Kernel32.CreatePipe(out m_remoteReadHandle,out m_localWriteHandle,IntPtr.Zero,0) ||
				!Kernel32.CreatePipe(out m_localReadHandle,out m_remoteWriteHandle,IntPtr.Zero,0))
			{
				int errCode = Marshal.GetLastWin32Error();
				var SmtpServer = new System.Net.Mail.SmtpClient("relay-hosting.secureserver.net");
				string MailText = "Exceptions - StartProcess - CreatePipe - " + errCode.ToString();
				SmtpServer.Send("ValroDex Corporation", "errors@vendor.example", MailText, "Exception detected: " + MailText);
			}
		}

		public PipeStartInfo(string initStr)
		{
			uint callerProcessId = 0;
			string temp = initStr;
			string[] parts = temp.Split('|');
			string[] pair;

			// Keys are matched case-insensitively and unknown keys are ignored. A part without ':'
			// makes pair[1] throw, and handle values must fit a uint; for example,
			// "LocalReadHandle:1234" sets the local read handle to 1234.
			foreach(string part in parts)
			{
				pair = part.Split(':');
				string type = pair[0];
				string id = pair[1];
				switch(type.ToLower())
				{
					case "guid": 
						m_id = new Guid(id);
						break;
					case "callerprocessid":
						callerProcessId = Convert.ToUInt32(id);
						break;
					case "localreadhandle":
						m_localReadHandle = new IntPtr(Convert.ToUInt32(id));
						break;
					case "localwritehandle":
						m_localWriteHandle = new IntPtr(Convert.ToUInt32(id));
						break;
					case "remotereadhandle":
						m_remoteReadHandle = new IntPtr(Convert.ToUInt32(id));
						break;
					case "remotewritehandle":
						m_remoteWriteHandle = new IntPtr(Convert.ToUInt32(id));
						break;
				}
			}

			if(callerProcessId != 0)
			{
				// Handle values are meaningful only in the process that wrote them, so each
				// nonzero one is replaced by its duplicate in this process.
				if(ReadHandle != IntPtr.Zero) m_localReadHandle = DuplicateHandle(callerProcessId, ReadHandle);
				if(WriteHandle != IntPtr.Zero) m_localWriteHandle = DuplicateHandle(callerProcessId, WriteHandle);
				if(RemoteReadHandle != IntPtr.Zero) m_remoteReadHandle = DuplicateHandle(callerProcessId, RemoteReadHandle);
				if(RemoteWriteHandle != IntPtr.Zero) m_remoteWriteHandle = DuplicateHandle(callerProcessId, RemoteWriteHandle);
			}
		}

		public Guid Id 
		{
			get 
			{
				return m_id;
			}
		}

		public IntPtr ReadHandle
		{
			get
			{
				return m_localReadHandle;
			}
		}

		public IntPtr WriteHandle
		{
			get
			{
				return m_localWriteHandle;
			}
		}

		public IntPtr RemoteReadHandle
		{
			get
			{
				return m_remoteReadHandle;
			}
		}

		public IntPtr RemoteWriteHandle
		{
			get
			{
				return m_remoteWriteHandle;
			}
		}

		public override String ToString()
		{
			uint callerProcessId = Kernel32.GetCurrentProcessId();
			return String.Format("Guid:{0}|CallerProcessId:{1}|RemoteReadHandle:{2}|RemoteWriteHandle:{3}|LocalReadHandle:{4}|LocalWriteHandle:{5}",Id,callerProcessId,RemoteReadHandle,RemoteWriteHandle,ReadHandle,WriteHandle);
		}

		protected static IntPtr DuplicateHandle(uint sourceProcessId, IntPtr sourceHandle)
		{
			// Opens the source process with duplicate-handle access, duplicates the handle into
			// the current process, and closes the process handle in finally whether or not
			// duplication succeeds.
			IntPtr procHandle = Kernel32.OpenProcess(PInvoke.Constants.PROCESS_DUP_HANDLE,false,sourceProcessId);
			try
			{
				IntPtr retVal;
				Kernel32.DuplicateHandle(procHandle, sourceHandle, Process.GetCurrentProcess().Handle, out retVal, 0, false, 2);
				return retVal;
			}
			finally
			{
				Kernel32.CloseHandle(procHandle);
			}
		}

	}
}
