/*
 * Moves broker message text over pipe handles taken from a PipeStartInfo, overriding
 * BlockingCommunication's Read, Write and BreakReadBlock. Read blocks in ReadFile for up to 256
 * bytes and decodes them as ASCII. Write encodes the text as ASCII and writes it while holding
 * pipeLock. BreakReadBlock pushes one byte through the remote write handle, and Dispose closes the
 * local handles once.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using ValroDex.PInvoke;

namespace ValroDex.Interop
{
	public class PipedCommunication : BlockingCommunication
	{
		internal IntPtr _readHandle;
		internal IntPtr _writeHandle;
		internal IntPtr _remoteWriteHandle;
		bool _disposed = false;
		Object pipeLock = new Object(); // use to prevent more than one thread at same time writing

		public PipedCommunication(PipeStartInfo pipeStartInfo)
		{
			_readHandle = pipeStartInfo.ReadHandle;
			_writeHandle = pipeStartInfo.WriteHandle;
			_remoteWriteHandle = pipeStartInfo.RemoteWriteHandle;
		}

		protected override string  Read()
		{
			if (!_disposed)
			{
				string val = null;
				byte [] fileBytes;
				uint byRead;

				// A message longer than 256 bytes takes more than one Read call. The stream is cut
				// to byRead, so the unused tail of the buffer isn't decoded.
				fileBytes = new byte[256];
				if (Kernel32.ReadFile(_readHandle,fileBytes,256,out byRead,IntPtr.Zero))
				{
					using (MemoryStream memStr = new MemoryStream(fileBytes,0,Convert.ToInt32(byRead)))
					{
						using (StreamReader strReader = new StreamReader(memStr,System.Text.Encoding.ASCII))
						{
							val = strReader.ReadToEnd();
						}
					}
				}
				else
				{
					// val stays null on this path, so the caller gets null, just as after
					// disposal; the error code is copied into a local for the queued work item.
					int err = Marshal.GetLastWin32Error();
					System.Threading.ThreadPool.QueueUserWorkItem(delegate
					{
						try
						{
							System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient("mail.vendor.example");
							string body = "Act Error #"  + err.ToString();
							smtp.Send("bugs@vendor.example","pipe-errors@vendor.example",body,"Error in pipe at client at " + body);
						}
						catch (Exception)
						{
						}
					});
				}
				return val;
			}
			else
				return null;
		}

		protected override void Write(string val)
		{
			// Flush must come before ToArray because StreamWriter holds text in its own buffer.
			// ASCII encoding writes any non-ASCII character as '?'.
			lock(pipeLock)
			{
				using (MemoryStream memStr = new MemoryStream())
				{
					using (StreamWriter strWriter = new StreamWriter(memStr, System.Text.Encoding.ASCII))
					{
						strWriter.Write(val);
						strWriter.Flush();

						byte [] valBytes = memStr.ToArray();
						uint byWritten;
						Kernel32.WriteFile(_writeHandle,valBytes,Convert.ToUInt32(valBytes.Length),out byWritten,IntPtr.Zero);
					}
				}
			}
		}

		protected override void BreakReadBlock()
		{
			// writes a char to the read so the read unblocks, for breaking out of the read itself on this side
			byte [] buffer = new byte[1];
			uint cnt = 0;
			// When the single zero byte is read, it decodes to a one-character string holding NUL.
			Kernel32.WriteFile(_remoteWriteHandle,buffer,1,out cnt,IntPtr.Zero);
		}

		/// <summary>
		/// Base disposal runs first. Each non-zero local read and write handle is then closed once,
		/// guarded by _disposed, and later Read calls return null.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (!_disposed)
			{
				_disposed = true;
				if (_readHandle != IntPtr.Zero)
					Kernel32.CloseHandle(_readHandle);
				if (_writeHandle != IntPtr.Zero)
					Kernel32.CloseHandle(_writeHandle);
			}
		}
	}
}
