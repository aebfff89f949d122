// Stand-in for FTPLib's FTP client (outside code that no registry serves): the members that
// Allador.Util.CourseSetup and ObviRix.Setup call, doing the FTP work through the framework's
// FtpWebRequest. Each command is its own request; the working directory is kept here.
using System;
using System.Collections;
using System.IO;
using System.Net;

namespace FTPLib
{
	public class FTP
	{
		public int timeout = 100000;

		readonly string server;
		readonly NetworkCredential credentials;
		string directory = "/";
		FtpWebRequest transfer;
		Stream remote, local;
		bool closeLocal, uploading;

		public FTP(string server, string user, string password)
		{
			this.server = server;
			credentials = new NetworkCredential(user, password);
		}

		// Logs in once to find out whether the server takes these credentials.
		public void Connect()
		{
			Request("", WebRequestMethods.Ftp.PrintWorkingDirectory).GetResponse().Close();
		}

		public void Disconnect()
		{
			CloseTransfer();
		}

		public void ChangeDir(string path)
		{
			if (path.StartsWith("/"))
				directory = "/";
			foreach (string part in path.Split('/'))
			{
				if (part == "..")
					directory = directory.Substring(0, Math.Max(directory.TrimEnd('/').LastIndexOf('/') + 1, 1));
				else if (part.Length > 0 && part != ".")
					directory += part + "/";
			}
		}

		public string GetWorkingDirectory()
		{
			return directory;
		}

		public void MakeDir(string name)
		{
			Command(name, WebRequestMethods.Ftp.MakeDirectory);
		}

		public void RemoveDir(string name)
		{
			Command(name, WebRequestMethods.Ftp.RemoveDirectory);
		}

		public void RemoveFile(string name)
		{
			Command(name, WebRequestMethods.Ftp.DeleteFile);
		}

		// Entries come as paths in the working directory, "<dir>/<name>".
		public ArrayList ListDirectories()
		{
			return List(true);
		}

		public ArrayList ListFiles()
		{
			return List(false);
		}

		public void OpenDownload(string remoteFile, Stream localStream, bool resume)
		{
			transfer = Request(remoteFile, WebRequestMethods.Ftp.DownloadFile);
			if (resume)
				transfer.ContentOffset = localStream.Position;
			remote = transfer.GetResponse().GetResponseStream();
			local = localStream;
			closeLocal = uploading = false;
		}

		public void OpenUpload(string localFile, string remoteFile)
		{
			OpenUpload(File.OpenRead(localFile), remoteFile, false);
			closeLocal = true;
		}

		public void OpenUpload(Stream localStream, string remoteFile, bool resume)
		{
			transfer = Request(remoteFile, resume ? WebRequestMethods.Ftp.AppendFile : WebRequestMethods.Ftp.UploadFile);
			remote = transfer.GetRequestStream();
			local = localStream;
			closeLocal = false;
			uploading = true;
		}

		// Each call moves one block and returns its size; 0 once the transfer is complete.
		public long DoDownload()
		{
			return Move(remote, local);
		}

		public long DoUpload()
		{
			return Move(local, remote);
		}

		long Move(Stream from, Stream to)
		{
			byte[] buffer = new byte[64 * 1024];
			int read = from.Read(buffer, 0, buffer.Length);
			if (read > 0)
				to.Write(buffer, 0, read);
			else
				CloseTransfer();
			return read;
		}

		void CloseTransfer()
		{
			if (transfer == null)
				return;
			remote.Close();
			if (closeLocal)
				local.Close();
			// An upload is done when the server answers after its data stream closed.
			if (uploading)
				transfer.GetResponse().Close();
			transfer = null;
		}

		ArrayList List(bool directories)
		{
			ArrayList entries = new ArrayList();
			using (WebResponse response = Request("", WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// Unix-style lines: the type is the first letter, the name is what follows the
					// eighth field.
					string[] fields = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
					if (fields.Length == 9 && (line[0] == 'd') == directories && fields[8] != "." && fields[8] != "..")
						entries.Add(directory + fields[8]);
				}
			}
			return entries;
		}

		void Command(string name, string method)
		{
			Request(name, method).GetResponse().Close();
		}

		FtpWebRequest Request(string name, string method)
		{
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + server + directory + name);
			request.Method = method;
			request.Credentials = credentials;
			request.Timeout = timeout;
			request.ReadWriteTimeout = timeout;
			return request;
		}
	}
}
