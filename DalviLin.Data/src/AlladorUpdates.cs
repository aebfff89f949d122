/*
 * Checks the server for a newer client build and, if one exists, downloads changed runtime files
 * into an Update folder next to the install directory. PerformInitCommands queues a version query,
 * and its reply handler starts UpdateToLatestVersion on a thread-pool thread through the
 * delegate's BeginInvoke. That worker fetches files one at a time, blocking on a shared
 * AutoResetEvent that the WebRetriever handlers signal. The static DownloadingUpdate and
 * UpdateReady flags report progress through the static PropertyChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using System.Reflection;
using System.Threading;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;
using Allador.Util;
using DalviLin.Runtime;
using System.Windows.Threading;

namespace DalviLin.Data
{
	public class AlladorUpdates
	{
		public AlladorUpdates() { }

		/// <summary>
		/// Read once when the type is initialized, so it keeps the version installed at startup.
		/// </summary>
		internal readonly static string m_LocalVersion = ProductVersion.GetInstalledVersion();

		public static string LocalVersion
		{
			get
			{
				return m_LocalVersion;
			}
		}

		internal static bool m_DownloadingUpdate = false;
		public static bool DownloadingUpdate
		{
			get
			{
				return m_DownloadingUpdate;
			}
			set
			{
				m_DownloadingUpdate = value;
				FirePropertyChanged("DownloadingUpdate");
			}
		}

		internal static bool m_UpdateReady = false;
		public static bool UpdateReady
		{
			get
			{
				return m_UpdateReady;
			}
			set
			{
				m_UpdateReady = value;
				FirePropertyChanged("UpdateReady");
			}
		}

		/// <summary>
		/// The type object is the sender because the properties are static and no instance exists.
		/// </summary>
		private static void FirePropertyChanged(string name)
		{
			if (m_PropertyChanged != null) m_PropertyChanged(typeof(AlladorUpdates), new PropertyChangedEventArgs(name));
		}

		static PropertyChangedEventHandler m_PropertyChanged = null;
		/// <summary>
		/// A compare-and-swap loop replaces a lock: if another thread changed m_PropertyChanged
		/// between the read and the exchange, CompareExchange returns the newer value and the loop
		/// retries.
		/// </summary>
		public static event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler _old = m_PropertyChanged;
				PropertyChangedEventHandler _new;
				do
				{
					_new = _old;
					PropertyChangedEventHandler _current = (PropertyChangedEventHandler)Delegate.Combine(_new, value);
					_old = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref m_PropertyChanged, _current, _new);
				} while (_old != _new);
			}
			remove
			{
				PropertyChangedEventHandler _old = m_PropertyChanged;
				PropertyChangedEventHandler _new;
				do
				{
					_new = _old;
					PropertyChangedEventHandler _current = (PropertyChangedEventHandler)Delegate.Remove(_new, value);
					_old = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref m_PropertyChanged, _current, _new);
				} while (_old != _new);
			}
		}

		static bool performedInitCommands = false;
		public static void PerformInitCommands()
		{
			if (performedInitCommands) return;
			performedInitCommands = true;
			
			//if there's an update ready, no need to continue
			if (ProductVersion.GetUpdateMSI() != null) return;

			Command cmdLatestVersion = new Command()
			{
				CommandType = CommandType.QueryLatestClientVersion,
				Priority = CommandPriority.High
			};
			// The reply goes to the private overload below, which is picked by the CommandHandler
			// signature.
			DataClientQueue.Add(cmdLatestVersion, new CommandHandler(PerformInitCommands));
		}
		private static void PerformInitCommands(Command command)
		{
			if (command.Status == CommandStatus.Succeeded)
			{
				CommandHandler commandUpdater = new CommandHandler(UpdateToLatestVersion);
				// Runs the work off the queue's callback thread; InitCommandUpdaterDone calls
				// EndInvoke to finish the asynchronous call.
				commandUpdater.BeginInvoke(command, new AsyncCallback(InitCommandUpdaterDone), commandUpdater);
			}
		}
		private static void InitCommandUpdaterDone(IAsyncResult ar)
		{
			((CommandHandler)ar.AsyncState).EndInvoke(ar);
		}
		private static void UpdateToLatestVersion(Command command)
		{
			// A background thread does not keep the process alive at exit during a download.
			Thread.CurrentThread.IsBackground = true;
			// The empty catch at the end swallows any exception, leaving the flags as they were
			// when it was thrown.
			try
			{
				string latestVersion = null;
				// The reply carries the latest version under ClientVersionString; every other
				// parameter names an update file, with its expected CRC32 as a decimal number in
				// Value.
				foreach (CommandParameter p in command.Parameters)
				{
					if (string.Compare("ClientVersionString", p.Name, true) == 0)
					{
						latestVersion = p.Value;
						break;
					}
				}
				if (latestVersion != null)
				{
					if (DataStrings.ClientVersionUpdateNeeded(m_LocalVersion, latestVersion))
					{
						//a newer version exists, download it
						DownloadingUpdate = true;
						// Goes two levels up from the assembly: for C:\App\bin\Client.dll the
						// folder is C:\App\Update.
						string destinationdir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "Update");
						// If several names end in .exe, the last one wins; with none, no trigger
						// file is written and UpdateReady stays false.
						string mainExe = null;
						foreach (CommandParameter p in command.Parameters)
						{
							if (string.Compare("ClientVersionString", p.Name, true) != 0)
							{
								string remoteFileName = p.Name;
								// A name that resolves outside the folder ends the whole run, not
								// just that file.
								string localPath = Path.Combine(destinationdir, remoteFileName);

								//every update file has to end up inside the update folder
								if (!IsWithinDirectory(localPath, destinationdir)) return;

								//keep track of the main executable for the update trigger file
								if (localPath.ToLower().EndsWith(".exe")) mainExe = localPath;

								// Files already present with a matching CRC32 are kept, so
								// leftovers from an interrupted run are reused.
								if (!File.Exists(localPath) || CRC32.GetCRC(localPath) != Convert.ToUInt32(p.Value))
								{
									string orbisurl = OrbisServer.OrbisServerURL;
									// A server address ending in Allador.GUI/Allador.app is cut
									// back to the text before that segment, then
									// Allador.Runtime/Download/ and the file name are appended.
									if (orbisurl.ToLower().EndsWith(@"allador.app")) orbisurl = orbisurl.Remove(orbisurl.LastIndexOf(@"Allador.GUI/Allador.app"));
									string runtimefile = orbisurl + "Allador.Runtime/Download/" + p.Name;

									LocalDB.Current.UpdateDownloadAcceleratorStatus();
									LocalDB.Current.UpdateStrictCRCCheckingStatus();

                                    WebRetriever web = new WebRetriever(null, new Uri(runtimefile), localPath, 1);
									web.DownloadError += new WebRetriever.DownloadErrorEvent(web_DownloadError);
									web.DownloadProgress += new WebRetriever.DownloadProgressEvent(web_DownloadProgress);
									// Cleared before each file so only this download's error
									// decides whether to stop.
									m_WaitForFileReady = false;
									web.BeginDownload();
									// Blocks this worker until the progress handler sees Done or
									// the error handler fires.
									waitForFileReady.WaitOne();
									// Detaching before the next file keeps a late event from this
									// retriever from releasing the next wait.
									web.DownloadError -= new WebRetriever.DownloadErrorEvent(web_DownloadError);
									web.DownloadProgress -= new WebRetriever.DownloadProgressEvent(web_DownloadProgress);
									waitForFileReady.Reset();
									// A failed download skips the remaining files and the trigger
									// file.
									if (m_WaitForFileReady) return;
								}
							}
						}

						// An empty .updatemsi file next to the main executable, such as
						// Update\Client.updatemsi for Update\Client.exe, marks the update as
						// downloaded.
						if (mainExe != null)
						{
							//create the .updatemsi trigger file
							FileStream updatemsi = new FileStream(Path.ChangeExtension(mainExe, ".updatemsi"), FileMode.Create);
							updatemsi.Close();

							DownloadingUpdate = false;
							UpdateReady = true;
							// The prompt is built on the UI thread through the Dispatcher because
							// this code runs on a worker thread.
							System.Windows.Window mainwindow = DalviLin.Runtime.ClientUI.MainWindow;
							if (mainwindow != null)
								mainwindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
									new ThreadStart(delegate()
									{
										new ProductUpdatePrompt();
									}));
						}
					}
				}
			}
			catch { }
		}
		private static bool IsWithinDirectory(string path, string baseDir)
		{
			// The trailing separator stops C:\App\Update2 from passing as inside C:\App\Update;
			// GetFullPath resolves segments first, so Update\..\x.dll fails.
			string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}
		static readonly AutoResetEvent waitForFileReady = new AutoResetEvent(false);
		static void web_DownloadProgress(object sender, WebRetriever.DownloadProgressArgs e)
		{
			// Progress fires many times; only the report with Done set releases the waiting
			// thread.
			if (((WebRetriever)sender).Done) waitForFileReady.Set();
		}

		//m_WaitForFileReady is set when a download failed
		static bool m_WaitForFileReady = false;
		static void web_DownloadError(object sender, WebRetriever.DownloadErrorArgs e)
		{
			m_WaitForFileReady = true;
			waitForFileReady.Set();
		}
	}
}
