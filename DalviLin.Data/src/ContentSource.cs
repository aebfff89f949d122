using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;

using Allador.Util;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// A place course content comes from, as the portal lists them for a user, school, company or
	/// organization, or as this machine installed them (owner Guid.Empty). A download source keeps
	/// its content in the web cache; AlternatePath is a disc beside it.
	/// </summary>
	public class ContentSource : IContentSource
	{
		/// <summary>
		/// Option words that Options may contain.
		/// </summary>
		public const string FolderResumeOption = "folderresume";
		public const string ChapterDownloadPathOption = "chapterdownloadpath";

		public ContentSource()
		{
			Path = Network = Options = string.Empty;
		}

		public Guid OwnerGuid { get; set; }
		public ContentSourceType SourceType { get; set; }
		public string Path { get; set; }
		public string ResolvedPath { get; set; }
		public string AlternatePath { get; set; }
		public string Network { get; set; }
		public string Options { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string Domain { get; set; }
		/// <summary>
		/// Downloads ask the server for newer copies of files already here.
		/// </summary>
		public bool ForceServerValidation { get; set; }

		public NetworkCredential GetCredential(Uri uri, string authType)
		{
			return string.IsNullOrEmpty(Username) ? null : new NetworkCredential(Username, Password, Domain);
		}

		/// <summary>
		/// The folder the content is read from and downloaded to: the source's folder on its share
		/// or on this machine, or the web cache for downloads, where a disc holding the header file
		/// becomes AlternatePath. Resolved tells whether the folder is there.
		/// </summary>
		public string Resolve(string headerFile, bool prompt, out bool resolved)
		{
			if (string.IsNullOrEmpty(ResolvedPath))
			{
				if (SourceType == ContentSourceType.DiscOrDownload || SourceType == ContentSourceType.Accelerator || SourceType == ContentSourceType.Web || SourceType == ContentSourceType.Url)
				{
					if (SourceType == ContentSourceType.DiscOrDownload)
						foreach (DriveInfo drive in DriveInfo.GetDrives())
							if (drive.DriveType == DriveType.CDRom && drive.IsReady && File.Exists(System.IO.Path.Combine(drive.RootDirectory.FullName, headerFile)))
								AlternatePath = drive.RootDirectory.FullName;
					ResolvedPath = string.IsNullOrEmpty(Path) ? WebCache.Root : Path;
				}
				else
					ResolvedPath = string.IsNullOrEmpty(Network) ? Path : Paths.ExpandPath(Network, Path);
			}
			resolved = Directory.Exists(ResolvedPath);
			return ResolvedPath;
		}

		/// <summary>
		/// The next use resolves the source again.
		/// </summary>
		public void Reset()
		{
			ResolvedPath = null;
		}

		/// <summary>
		/// Same kind of source at the same place.
		/// </summary>
		public bool IsEquivalent(ContentSource other)
		{
			return Equals(other);
		}

		public override bool Equals(object obj)
		{
			ContentSource other = obj as ContentSource;
			return other != null && other.SourceType == SourceType && string.Equals(other.Path, Path, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(other.Network, Network, StringComparison.OrdinalIgnoreCase) && string.Equals(other.Options, Options, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return SourceType.GetHashCode() ^ Path.ToLower().GetHashCode() ^ Network.ToLower().GetHashCode();
		}

		/// <summary>
		/// Keeps the folder courses were installed to from this source as a source of this machine.
		/// </summary>
		public void AddMachineLocalSource(string path)
		{
			new ContentSource { SourceType = ContentSourceType.Installed, Path = path, Options = Options }.Save();
		}

		/// <summary>
		/// The outline files in the source's outlines folder; null when the source cannot be read.
		/// The callback runs on a pool thread.
		/// </summary>
		public void GetInstalledCourses(Action<IEnumerable<string>> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				List<string> outlineFiles = null;
				try
				{
					bool resolved;
					string outlines = Paths.ExpandPath(Resolve("", false, out resolved), "outlines");
					if (Directory.Exists(outlines))
						outlineFiles = new List<string>(Array.ConvertAll(Directory.GetFiles(outlines), f => System.IO.Path.GetFileName(f)));
				}
				catch (IOException)
				{
				}
				callback(outlineFiles);
			});
		}

		internal void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT INTO ContentSources (OwnerGuid, SourceType, Path, Network, Options, Username, Password, Domain, AlternatePath) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)",
				OwnerGuid.ToString(), SourceType.ToString(), Path, Network, Options, Username, Password, Domain, AlternatePath);
		}

		/// <summary>
		/// Gives the owner's sources kept here at once, then those the portal sends, stored in
		/// their place.
		/// </summary>
		public static void GetContentSources(Guid ownerGuid, ContentSourcesCallback callback)
		{
			callback(LoadByOwner(ownerGuid), false);
			ManagedCollection<ContentSource>.PerformCommand(CommandType.GetContentSources, ownerGuid.ToString(), null, null, delegate(Command command)
			{
				if (command.Status != CommandStatus.OK || command.Objects.Length == 0)
					return;
				lock (LocalDB.Current)
				{
					LocalDB.Current.ExecuteNonQuery("DELETE FROM ContentSources WHERE OwnerGuid = ?", ownerGuid.ToString());
					foreach (PortalObject po in command.Objects)
						PortalObjectConverter.Fill(new ContentSource { OwnerGuid = ownerGuid }, po).Save();
				}
				callback(LoadByOwner(ownerGuid), true);
			});
		}

		internal static ContentSource[] LoadByOwner(Guid ownerGuid)
		{
			List<ContentSource> sources = new List<ContentSource>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader("SELECT SourceType, Path, Network, Options, Username, Password, Domain, AlternatePath FROM ContentSources WHERE OwnerGuid = ?", ownerGuid.ToString()))
					while (reader.Read())
						sources.Add(new ContentSource
						{
							OwnerGuid = ownerGuid,
							SourceType = (ContentSourceType)Enum.Parse(typeof(ContentSourceType), reader.GetString(0)),
							Path = User.Text(reader[1]),
							Network = User.Text(reader[2]),
							Options = User.Text(reader[3]),
							Username = reader[4] as string,
							Password = reader[5] as string,
							Domain = reader[6] as string,
							AlternatePath = reader[7] as string
						});
			}
			return sources.ToArray();
		}
	}

	/// <summary>
	/// Gets course content for the viewers from the current source: at once when it is there,
	/// through the download queue for download sources, else by prompting for the disc or folder.
	/// </summary>
	public static class ContentRetriever
	{
		public delegate void ContentPromptHandler(ContentPromptArgs args);

		public class ContentPromptArgs
		{
			public readonly string ContentPath;
			public readonly XmlNode ResourceNode;

			public ContentPromptArgs(string contentPath, XmlNode resourceNode)
			{
				ContentPath = contentPath;
				ResourceNode = resourceNode;
			}
		}

		internal static ContentSource currentSource;
		internal static bool prompting;
		internal static Exception errorForPrompt;
		internal static ContentHandlerArgs promptedRequest;
		internal static ContentHandler promptedHandler;

		public static event PropertyChangedEventHandler PropertyChanged;
		public static event ContentPromptHandler OnPrompt;

		public static ContentSource CurrentSource
		{
			get { return currentSource; }
		}

		public static bool Prompting
		{
			get { return prompting; }
			set
			{
				prompting = value;
				OnPropertyChanged("Prompting");
			}
		}

		/// <summary>
		/// The download error that made the prompt; null for a disc or folder prompt.
		/// </summary>
		public static Exception ErrorForPrompt
		{
			get { return errorForPrompt; }
		}

		internal static void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(typeof(ContentRetriever), new PropertyChangedEventArgs(name));
		}

		internal static void SetCurrentSource(ContentSource source)
		{
			currentSource = source;
			OnPropertyChanged("CurrentSource");
		}

		/// <summary>
		/// Picks the source for the user's courses: a share accelerator, else the first folder of
		/// this machine's, the user's or the owner's sources that is there, else downloads. The
		/// callback runs once it is picked.
		/// </summary>
		public static void Initialize(User user, ThreadStart callback)
		{
			ContentSource chosen = null;
			if (!string.IsNullOrEmpty(ContentRequestQueue.ShareAccelerator))
				chosen = new ContentSource { SourceType = ContentSourceType.Accelerator, Path = ContentRequestQueue.ShareAccelerator };
			foreach (Guid owner in new Guid[] { Guid.Empty, user.ID, user.OwnerGuid, user.OrganizationGuid })
				foreach (ContentSource source in ContentSource.LoadByOwner(owner))
				{
					bool resolved;
					if (chosen == null && source.SourceType != ContentSourceType.DiscOrDownload && (source.Resolve("", false, out resolved) != null && resolved))
						chosen = source;
				}
			SetCurrentSource(chosen ?? new ContentSource { SourceType = ContentSourceType.DiscOrDownload });
			if (callback != null)
				callback();
		}

		public static void InitializeForDownload()
		{
			SetCurrentSource(new ContentSource { SourceType = ContentSourceType.DiscOrDownload });
		}

		/// <summary>
		/// Content is read from that folder as it is.
		/// </summary>
		public static void InitializeStaticContentSource(string folder)
		{
			SetCurrentSource(new ContentSource { SourceType = ContentSourceType.Path, Path = folder, ResolvedPath = folder });
		}

		public static bool ContentExists(string contentPath)
		{
			bool resolved;
			string root = currentSource.Resolve("", false, out resolved);
			return resolved && File.Exists(Paths.ExpandPath(root, contentPath));
		}

		/// <summary>
		/// Context is the source to read from, else the outline node the content is for (with the
		/// current source). The handler gets Completed once the content is under the source's
		/// resolved path.
		/// </summary>
		public static void RequestContent(object context, string contentPath, string contentRoot, string title, object tag, ContentHandler handler,
			ContentRequestPriority priority, bool wantDownloadStatus, bool preload, bool critical)
		{
			ContentSource source = context as ContentSource ?? currentSource;
			bool resolved;
			string root = source.Resolve(System.IO.Path.GetFileName(contentPath), true, out resolved);
			if (resolved && File.Exists(Paths.ExpandPath(root, contentPath)))
			{
				handler(new ContentHandlerArgs(tag, title, source, contentPath, RetrievalStatus.Completed, null));
				return;
			}
			XmlNode node = context as XmlNode;
			if (source.SourceType == ContentSourceType.DiscOrDownload || source.SourceType == ContentSourceType.Accelerator || source.SourceType == ContentSourceType.Web || source.SourceType == ContentSourceType.Url)
				ContentRequestQueue.RequestContent(source, contentRoot, contentPath, title, tag, delegate(ContentHandlerArgs args)
				{
					if (args.RetrievalStatus == RetrievalStatus.Error && node != null)
						Prompt(args, null, args.Exception, node);
					handler(args);
				}, priority, wantDownloadStatus, preload, critical);
			else
				Prompt(new ContentHandlerArgs(tag, title, source, contentPath, RetrievalStatus.Error, null), handler, null, node);
		}

		/// <summary>
		/// Asks the user for the disc or folder, or to go online after a download error. A prompted
		/// request gets Error when the prompt is cancelled.
		/// </summary>
		internal static void Prompt(ContentHandlerArgs request, ContentHandler handler, Exception error, XmlNode node)
		{
			promptedRequest = request;
			promptedHandler = handler;
			errorForPrompt = error;
			Prompting = true;
			if (OnPrompt != null)
				OnPrompt(new ContentPromptArgs(request.ContentPath, node));
		}

		public static void CancelPrompt()
		{
			ContentHandler handler = promptedHandler;
			ContentHandlerArgs request = promptedRequest;
			promptedHandler = null;
			promptedRequest = null;
			errorForPrompt = null;
			Prompting = false;
			if (handler != null)
				handler(request);
		}

		/// <summary>
		/// Ends any prompt; clearRequests drops the queued downloads, cancelDownload stops the one
		/// running.
		/// </summary>
		public static void Reset(bool clearRequests, bool cancelDownload)
		{
			if (prompting)
				CancelPrompt();
			if (clearRequests)
				ContentRequestQueue.ClearAll();
			if (cancelDownload)
				ContentRequestQueue.CancelCurrentDownload();
		}
	}
}
