/*
 * Hosts a simulation in a WPF user control. When the data context changes, the control resolves
 * the simulation's path and retrieves its content. It then fetches the files the scenario page
 * references, one request at a time, before showing that page in an embedded browser and enabling
 * launch. Launch picks a path by the object path's extension: .sim and .sdf run an external
 * executable and score from an ini file, .rdx drives an out-of-process viewer through a remoting
 * requestor, and .htm/.html run in a SilverSim form. Each path sets the static CurrentScore and
 * CurrentResponseDetails, can post the score and can show a results window, while last-report HTML
 * is rebuilt from stored response details. The data, objectPath, contentArgs and launchTime fields
 * are shared state that launch and report code read, so they must be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using DalviLin.Data;
using DalviLin.Printing;
using DalviLin.Runtime;
using DalviLin.Viewers.SimTasks;
using Allador.Util;
using ValroDex.Interop;
using ValroDex.Resources;
using System.Xml;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using Resource = ValroDex.Resources.Resource;

namespace DalviLin.Viewers
{
	/// <summary>
	/// Interaction logic for SimViewer.xaml
	/// </summary>
	public partial class SimViewer : UserControl, IPrint, IViewer
	{
		/// <summary>
		/// Static, so it is shared by every viewer instance. Each launch path sets it when the
		/// simulation ends, and ContentLoaded displays it once and then clears it. It holds a 0 to
		/// 1 fraction, except when ShowSim runs with ScoreAsPoints, where it holds raw points.
		/// </summary>
		public static double? CurrentScore;
		/// <summary>
		/// Static details string from the last launch. For ini-scored runs it has one entry per
		/// task, with '*' for a task not done. It is empty when no ini file existed and null when
		/// building the entries failed.
		/// </summary>
		public static string CurrentResponseDetails;

		/// <summary>
		/// Passed to SilverSimForm.ShowSim when an .htm/.html simulation is launched.
		/// </summary>
		bool allowMinimize = true;

		public bool ScoreAsPoints { get; set; }

		public bool AllowMinimize
		{
			get { return allowMinimize; }
			set { allowMinimize = value; }
		}

		public bool SuppressScorePosting { get; set; }
		public bool SuppressShowResults { get; set; }

		/// <summary>
		/// The setter changes bLaunch only while the control is visible. LoadFilePathContent
		/// applies the value again when it makes the control visible, so a value set while hidden
		/// still takes effect.
		/// </summary>
		bool preventLaunch;
		public bool PreventLaunch
		{
			get { return preventLaunch; }
			set
			{
				preventLaunch = value;

				if (Visibility == Visibility.Visible)
					bLaunch.IsEnabled = !preventLaunch;
			}
		}

		/// <summary>
		/// Matches include comments such as &lt;!-- #include file="part.htm" --&gt; in any case,
		/// capturing the quoted file name lazily. ReadSdf uses it to inline included files into the
		/// explanation text.
		/// </summary>
		static readonly Regex nextIncludePattern = new Regex(@"\<!--\s*\#include\s*file\s*=\s*\""(.*?)\""\s*-->", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		readonly WebBrowserEx browser;

		/// <summary>
		/// The control stays hidden until LoadFilePathContent has finished loading the scenario
		/// page. The embedded browser has navigation, drag-and-drop and browser shortcuts turned
		/// off before it is placed in frmHost.
		/// </summary>
		public SimViewer()
		{
			InitializeComponent();

			Visibility = Visibility.Hidden;

			browser = new WebBrowserEx
			{
				AllowNavigation = false,
				AllowWebBrowserDrop = false,
				WebBrowserShortcutsEnabled = false
			};
			frmHost.Child = browser;
		}

		/// <summary>
		/// Hides the simulation's title controls (i.e., Scoring and Last Report).
		/// </summary>
		public void HideTitleControls()
		{
			Margin = new Thickness(-1, -2, -1, 0);
			bScoring.Visibility = Visibility.Collapsed;
			bHost.BorderThickness = new Thickness(0, 0, 0, 1);
			spTitle.BorderThickness = new Thickness(0, 1, 0, 0);
		}

		/// <summary>
		/// Queue of files that the scenario page references. BuildFilePathsForHTML fills it and
		/// LoadFilePathContent drains it from the front, one content request per entry.
		/// </summary>
		readonly List<string> filePaths = new List<string>();

		string viewerId;
		string objectPath;

		ContentHandlerArgs contentArgs;

		/// <summary>
		/// XmlNode taken from DataContext. Its href, index, title and application attributes are
		/// read here, and it is the key passed to score lookup and posting.
		/// </summary>
		XmlNode data;
		string lastReportPath;
		/// <summary>
		/// Set by Launch. Elapsed time from it is the posted time in seconds unless a viewer
		/// reports its own time.
		/// </summary>
		DateTime launchTime;

		/// <summary>
		/// objectId is the href attribute unchanged, and viewerId is the index attribute or an
		/// empty string. objectPath is the lower-cased href, rewritten when a redirect setting
		/// exists, then made relative to "Outlines".
		/// </summary>
		static void ExtractDataInfo(XmlNode data, out string objectId, out string viewerId, out string objectPath)
		{
			objectId = data.Attributes["href"].Value;
			viewerId = data.Attributes["index"] != null ? data.Attributes["index"].Value : "";

			object redirX = RuntimeData.GetData("SilverlightSimRedirectPath");

			objectPath = objectId.ToLower();

			// The redirect setting is a comma-separated list of from=to pairs, and each pair needs
			// an '=' so a[1] exists. Pairs are applied in order as plain substring replacements on
			// the lower-cased path; for example "old=new" turns "old\lab.sdf" into "new\lab.sdf",
			// and then .sdf and .rdx become .html. A redirected object therefore takes the
			// .htm/.html branches in Launch and in the report code.
			if (redirX != null && ((string)redirX).Length > 0)
			{
				string s = ((string)redirX).ToLower();
				var paths = s.Split(',');
				foreach (string p in paths)
				{
					string[] a = p.Split('=');
					objectPath = objectPath.Replace(a[0], a[1]);
				}
				objectPath = objectPath.Replace(".sdf", ".html");
				objectPath = objectPath.Replace(".rdx", ".html");
			}

			objectPath = Paths.ExtractRelativePath("Outlines", objectPath);
		}

		/// <summary>
		/// Runs when DataContext changes. With no current outline file, the content source is the
		/// directory three levels above objectPath, for example "a" for "a\b\c\sim.sdf"; it is
		/// resolved at once and ContentLoaded runs synchronously. Otherwise the content is
		/// requested from the outline's simulation zip, and ContentLoaded runs later on the
		/// dispatcher through OnHandleRetrievedContent.
		/// </summary>
		void OnDataChanged(object s, DependencyPropertyChangedEventArgs e)
		{
			data = DataContext as XmlNode;

			string objectId;
			ExtractDataInfo(data, out objectId, out viewerId, out objectPath);

			var outlineFilePath = RuntimeData.GetData("CURRENT_OUTLINEFILE") as string;
			if (outlineFilePath == null)
			{
				var contentSource = new ContentSource { SourceType = ContentSourceType.System, Path = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(objectPath))) };
				// Read at once rather than through a request, so it is resolved here.
				bool resolved;
				contentSource.Resolve("", false, out resolved);
				contentArgs = new ContentHandlerArgs(null, null, contentSource, null, RetrievalStatus.Retrieved, null);
				ContentLoaded();
			}
			else
			{
				// For example, outline file "course.xml" gives "Sims\course.zip". When a redirect
				// setting is present it gives "Sims\course_redirx.zip".
				var simFilePath = "Sims\\" + Path.ChangeExtension(outlineFilePath, ".zip");

				object redirX = RuntimeData.GetData("SilverlightSimRedirectPath");
				if (redirX != null && ((string)redirX).Length > 0)
					simFilePath = simFilePath.Replace(".zip", "_redirx.zip");

				ContentRetriever.RequestContent(data, objectPath, simFilePath, viewerId, this, OnHandleRetrievedContent, ContentRequestPriority.CriticalPath, true, false, true);
			}
		}

		/// <summary>
		/// Derives the same object path and zip name as OnDataChanged without needing an instance,
		/// so content can be queued before a viewer exists. It does not add the _redirx suffix. If
		/// there is no current outline file, Path.ChangeExtension returns null and the zip path is
		/// just "Sims\".
		/// </summary>
		public static Preload[] GetPreloads(XmlNode node)
		{
			string objectId, viewerId, objectPath;
			ExtractDataInfo(node, out objectId, out viewerId, out objectPath);

			var outlineFilePath = RuntimeData.GetData("CURRENT_OUTLINEFILE") as string;

			var simFilePath = "Sims\\" + Path.ChangeExtension(outlineFilePath, ".zip");

			return new[] { new Preload(objectPath, simFilePath, viewerId) };
		}

		/// <summary>
		/// Maps a simulation file to its scenario page. "c:\s\lab.html" becomes
		/// "c:\s\lab_scen.html", because "_scen.htm" is appended and the extension is then changed
		/// back to the original. .sim and .sdf give "c:\s\lab_s.htm". .rdx reads the file and
		/// combines its ScenarioUrl with the file's directory. Any other extension returns null.
		/// </summary>
		public static string GetScenarioFilename(string simPath)
		{
			switch (Path.GetExtension(simPath).ToLower())
			{
				case ".html":
				case ".htm":
					return Path.ChangeExtension(Path.Combine(Path.GetDirectoryName(simPath), Path.GetFileNameWithoutExtension(simPath)) + "_scen.htm", Path.GetExtension(simPath));

				case ".sim":
					return Path.Combine(Path.GetDirectoryName(simPath), Path.GetFileNameWithoutExtension(simPath)) + "_s.htm";

				case ".sdf":
					return Path.Combine(Path.GetDirectoryName(simPath), Path.GetFileNameWithoutExtension(simPath)) + "_s.htm";

				case ".rdx":
					string xml;

					using (var sr = new StreamReader(simPath))
						xml = sr.ReadToEnd();

					var simRsrc = new SimulationResource(xml);

					return Path.Combine(Path.GetDirectoryName(simPath), simRsrc.ScenarioUrl);
			}

			return null;
		}

		/// <summary>
		/// Replaces contentArgs as a side effect, so later launches and reports resolve files from
		/// this source as well.
		/// </summary>
		public string GetScenarioUrl(IContentSource contentSource)
		{
			contentArgs = new ContentHandlerArgs(null, null, contentSource, null, RetrievalStatus.Retrieved, null);
			return GetScenarioUrlInternal();
		}

		/// <summary>
		/// Requires contentArgs and objectPath to be set already. It expands objectPath against the
		/// resolved source root before mapping it to the scenario file.
		/// </summary>
		public string GetScenarioUrlInternal()
		{
			string path = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, objectPath);
			return GetScenarioFilename(path);
		}

		/// <summary>
		/// Runs once content is available. It refreshes the last-report link, shows any pending
		/// score, queues the scenario page's dependent files, and then starts loading them.
		/// </summary>
		private void ContentLoaded()
		{
			UpdateLastReport();

			// show score button

			if (!SuppressScorePosting)
			{
				if (CurrentScore.HasValue)
				{
					// Shows the pending score as a whole percent; for example 0.756 gives "76%".
					// lLastScore is always set to "100%". CurrentScore is then cleared so the
					// score is shown only once.
					lScorePercent.Text = string.Format("{0}%", (int)Math.Round(CurrentScore.Value * 100));
					lLastScore.Text = string.Format("{0}%", (int)Math.Round(100.0));
					bScore.Visibility = Visibility.Visible;
					CurrentScore = null;
				}
			}

			// get updated last report

			switch (Path.GetExtension(objectPath).ToLower())
			{
				case ".htm":
				case ".html":
				case ".sdf":
				case ".rdx":
					UpdateLastReport();
					break;
			}

			// get filepaths inside sim
			
			string scenarioUrl = GetScenarioUrlInternal();

			// build sim file path list
			HTMLHelper.BuildFilePathsForHTML(contentArgs.ContentSource.ResolvedPath, Paths.ExtractRelativePath(contentArgs.ContentSource.ResolvedPath, scenarioUrl), filePaths);

			LoadFilePathContent();
		}

		/// <summary>
		/// Handles one queued file per call. Each request completes in OnLoadFilePathContent, which
		/// queues this method again on the dispatcher. When the queue is empty, the browser
		/// navigates to the scenario page and the control becomes visible and launchable. A
		/// NotFound result stops the chain and leaves the control hidden, and any exception here is
		/// swallowed.
		/// </summary>
		private void LoadFilePathContent()
		{
			if (browser == null)
				return;

			try
			{
				if (filePaths.Count == 0)
				{
					string scenarioUrl = GetScenarioUrlInternal();

					if (scenarioUrl != null)
						browser.Url = new Uri(scenarioUrl);

					Visibility = Visibility.Visible;
					bLaunch.IsEnabled = !PreventLaunch;
				}
				else
				{
					string path = filePaths[0];
					filePaths.RemoveAt(0);

					// The request identifier combines viewerId and the file name, for example "3
					// page.js".
					ContentRetriever.RequestContent(contentArgs.ContentSource, path, null, viewerId + " " + Path.GetFileName(path), this, OnLoadFilePathContent, ContentRequestPriority.CriticalPath, true, false, true);
				}
			}
			catch { }
		}

		/// <summary>
		/// Hides the link first and shows it again only when stored response details exist and a
		/// report path is set. lastReportPath is not reset here, so a path built by an earlier call
		/// still counts.
		/// </summary>
		public void UpdateLastReport()
		{
			lLastReport.Visibility = Visibility.Collapsed;

			string details;
			float lastRequiredScore, lastActualScore;
			int secs;

			if (Scores.GetLastResponseDetails(data, out lastRequiredScore, out lastActualScore, out details, out secs))
			{
				UpdateLastReport(lastRequiredScore, lastActualScore, details, secs);
				if (!string.IsNullOrEmpty(lastReportPath))
					lLastReport.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Chooses the report builder by extension. .sim builds no report. .sdf builds one only
		/// when details are present, because GenerateSdfLastReport reads one detail character per
		/// task. An exception leaves the previous lastReportPath in place.
		/// </summary>
		public void UpdateLastReport(float lastRequiredScore, float lastActualScore, string lastResponseDetails, int lastSecondsInResource)
		{
			try
			{
				switch (Path.GetExtension(objectPath).ToLower())
				{
					case ".sim":
						break;

					case ".htm":
					case ".html":
						lastReportPath = GenerateHtmlLastReport(lastRequiredScore, lastActualScore, lastResponseDetails, lastSecondsInResource);
						break;

					case ".sdf":
						if (!string.IsNullOrEmpty(lastResponseDetails))
							lastReportPath = GenerateSdfLastReport(lastRequiredScore, lastActualScore, lastResponseDetails, lastSecondsInResource);
						break;

					case ".rdx":
						lastReportPath = GenerateRdxLastReport(lastRequiredScore, lastActualScore, lastResponseDetails, lastSecondsInResource);
						break;
				}
			}
			catch { }
		}

		/// <summary>
		/// Raised before launching. All handlers receive the same args object, so any handler that
		/// sets AllowLaunch to false cancels the launch unless a later handler sets it back to
		/// true.
		/// </summary>
		public event ConfirmLaunchHandler ConfirmLaunch;
		public class ConfirmLaunchArgs : EventArgs
		{
			public bool AllowLaunch = true;
		}
		public delegate void ConfirmLaunchHandler(object sender, ConfirmLaunchArgs args);

		public event EventHandler AfterLaunch;

		private void bLaunch_Click(object sender, RoutedEventArgs e)
		{
			Launch();
		}

		/// <summary>
		/// Launches the simulation after loading the sim from the specified content source.
		/// </summary>
		/// <param name="contentSource"></param>
		public void DoLaunch(IContentSource contentSource)
		{
			// Replaces contentArgs before launching, because the .sim, .sdf and .rdx launchers
			// resolve every file from contentArgs.ContentSource.
			contentArgs = new ContentHandlerArgs(null, null, contentSource, null, RetrievalStatus.Retrieved, null);
			Launch();
		}

		public void DoLaunch()
		{
			Launch();
		}

		/// <summary>
		/// Runs on the UI thread. After the ConfirmLaunch check it clears the score labels and
		/// records launchTime. The .sim, .sdf and .rdx launchers run on a thread-pool thread
		/// through the delegate's BeginInvoke, with OnAsyncLaunchComplete as the callback, and the
		/// application is hidden right after they start. The .htm/.html path instead runs ShowSim
		/// synchronously, and only when the required Silverlight version is installed.
		/// </summary>
		void Launch()
		{
			if (ConfirmLaunch != null)
			{
				var args = new ConfirmLaunchArgs();
				ConfirmLaunch(this, args);
				if (!args.AllowLaunch) return;
			}

			lScorePercent.Text = "";
			lLastScore.Text = "";

			if (!SuppressScorePosting)
				bScore.Visibility = Visibility.Visible;

			launchTime = DateTime.Now;

			ThreadStart launchProc = null;

			switch (Path.GetExtension(objectPath).ToLower())
			{
				case ".sim":
					launchProc = LaunchSim;
					break;

				case ".htm":
				case ".html":
					bool silverlight4 = false;
					// Scans every Requirement element in the whole owner document, not only this
					// node, comparing names case-insensitively. A "silverlight4" requirement
					// selects the version 4 check; otherwise version 3 is checked.
					foreach (XmlNode req in data.OwnerDocument.DocumentElement.SelectNodes("//Requirement"))
					{
						switch (req.Attributes["name"].Value.ToLower())
						{
							case "silverlight4":
								silverlight4 = true;
								break;
						}
					}
					if ((silverlight4 && Prerequisites.Silverlight4IsInstalled) ||
						(!silverlight4 && Prerequisites.Silverlight3IsInstalled))
					{
						ClientUI.HideApplication();
						ShowSim();
						if (AfterLaunch != null) AfterLaunch(this, new EventArgs());
						return;
					}
					MessageBox.Show(string.Format("This simulation requires Silverlight {0} to be installed.", (silverlight4 ? "4" : "3")), "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Information);
					CourseBrowser.InvokePrerequisites();
					return;

				case ".sdf":
					launchProc = LaunchSdf;
					break;

				case ".rdx":
					launchProc = LaunchRdx;
					break;
			}

			// launchProc is passed as the async state so that OnAsyncLaunchComplete can call
			// EndInvoke on the same delegate.
			if (launchProc != null)
				launchProc.BeginInvoke(OnAsyncLaunchComplete, launchProc);

			ClientUI.HideApplication();
		}

		/// <summary>
		/// Runs on the worker thread that ran the launcher. AfterLaunch is raised on that thread
		/// and ShowApplication is queued to the UI thread. EndInvoke then rethrows any exception
		/// the launcher let escape, so it can be shown in a message box.
		/// </summary>
		void OnAsyncLaunchComplete(IAsyncResult ar)
		{
			if (AfterLaunch != null) AfterLaunch(this, new EventArgs());

			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(ShowApplication));

			ThreadStart ts = (ThreadStart)ar.AsyncState;
			try
			{
				ts.EndInvoke(ar);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		void ShowApplication()
		{
			ClientUI.ShowApplication();
		}

		/// <summary>
		/// Starts the executable named by the node's application attribute with three quoted
		/// arguments. For objectPath "outlines\lab1\sims\net.sim" they are "lab1", "net" and an
		/// empty string, meaning the directory two levels up, the file name without extension, and
		/// nothing. The worker thread then blocks until the process exits, and the result is scored
		/// from "net.ini" in the temp directory.
		/// </summary>
		private void LaunchSim()
		{
			string appPath = data.Attributes["application"].Value;
			appPath = Paths.ExpandRelativePath(contentArgs.ContentSource.ResolvedPath, "Outlines", appPath);

			string path = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, this.objectPath);

			string args = string.Format("\"{0}\" \"{1}\" \"\"", Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(objectPath))), Path.GetFileNameWithoutExtension(path));

			ProcessStartInfo psi = new ProcessStartInfo(appPath, args) { UseShellExecute = false };

			Process proc = Process.Start(psi);

			if (proc != null)
				proc.WaitForExit();

			OnSimExit(null, Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(path) + ".ini"));
		}

		/// <summary>
		/// Kills every process with the given name. A failure on one process is ignored, and so is
		/// a failure of the lookup itself.
		/// </summary>
		static void KillAll(string procName)
		{
			try
			{
				var procs = Process.GetProcessesByName(procName);
				foreach (var proc in procs)
				{
					try { proc.Kill(); }
					catch { }
				}
			}
			catch { }
		}

		/// <summary>
		/// Ends running processes with these five names before the engine starts. It then reads the
		/// SDF resource, deletes any leftover ini file, runs Programs\SimEngine.exe and waits for
		/// it to exit. Finally it scores the run from the ini file and shows the response file's
		/// results, if one was written. All failures are reported in a message box instead of
		/// reaching EndInvoke.
		/// </summary>
		void LaunchSdf()
		{
			KillAll("SimSwitch");
			KillAll("SimEngine");
			KillAll("Scenario");
			KillAll("XPDtop");
			KillAll("PCHWDtop");

			try
			{
				SimulationResource sim;
				Context ctx;
				string path;

				ReadSdf(out sim, out ctx, out path);

				string tmpDir = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, objectPath);

				string tmpTempPath = null;
				var regEnvKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\ValroDex", false);
				if (regEnvKey != null)
					tmpTempPath = (string)regEnvKey.GetValue("TempPath");
				// Uses the ValroDex TempPath registry value only when it names an existing
				// directory other than "\\". This must match where SimEngine writes its ini and
				// response files.
				if (tmpTempPath == null || tmpTempPath == "\\" || !Directory.Exists(tmpTempPath))
					tmpTempPath = Path.GetTempPath();

				// Deleting the old ini first means OnSimExit's missing-file branch reflects this
				// run, not a result left over from an earlier one.
				try
				{
					File.Delete(Path.Combine(tmpTempPath, Path.GetFileNameWithoutExtension(tmpDir) + ".ini"));
				}
				catch { }

				// tmpDir holds the expanded sim file path. For "c:\c\sims\net.sdf" the engine is
				// "c:\c\sims\Programs\SimEngine.exe", with the arguments "c:\c\sims" and
				// "net.sdf".
				string ssPath = Path.Combine(Path.GetDirectoryName(tmpDir), @"Programs\SimEngine.exe");

				string args = string.Format("\"{0}\" \"{1}\"", Path.GetDirectoryName(tmpDir), Path.GetFileName(tmpDir));

				var psi = new ProcessStartInfo(ssPath, args);
				// Adds WriteViewerResponse to the child process's environment only. The
				// _response.xml file below is read only if it exists after the engine exits.
				psi.EnvironmentVariables["WriteViewerResponse"] = "True";
				psi.UseShellExecute = false;

				var p = Process.Start(psi);

				if (p != null)
					p.WaitForExit();

				OnSimExit(sim, Path.Combine(tmpTempPath, Path.GetFileNameWithoutExtension(tmpDir) + ".ini"));

				string responsePath = Path.Combine(tmpTempPath, Path.GetFileNameWithoutExtension(tmpDir) + "_response.xml");

				if (File.Exists(responsePath))
				{
					using (StreamReader sr = new StreamReader(responsePath))
					{
						var viewerResponse = new ViewerResponse(sr.ReadToEnd());
						// Results must be shown on the UI thread. This delegate also shows the
						// application again, and OnAsyncLaunchComplete queues ShowApplication as
						// well.
						Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
						{
							ShowApplication();
							if (!SuppressShowResults)
								SimResultsWindow.ShowResults(sim, ctx, viewerResponse, path, data);
						}));
					}

					try
					{
						File.Delete(responsePath);
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Caps the posted time at 3600 seconds. For example, 5000 becomes 3600 and 1200 is
		/// unchanged.
		/// </summary>
		static uint NormalizeSimTime(uint time)
		{
			if (time > 3600) time = 3600;
			return time;
		}

		/// <summary>
		/// Without an ini file the score is 1.0 for a .sim run (sim is null) or for an SDF whose
		/// scoring method is "none", and 0.0 otherwise. The posted value is Convert.ToInt32 of that
		/// score, so it is 1 or 0. With an ini file, Task keys seen before the [RESULT] header mark
		/// tasks as attempted. Once that header is found (in any case), every later line is read as
		/// a percent, taskscores or tasks entry.
		/// </summary>
		private void OnSimExit(SimulationResource sim, string iniPath)
		{
			if (!File.Exists(iniPath))
			{
				CurrentScore = sim != null ? (string.Compare(sim.ScoringMethod.MethodName, "none", true) == 0 ? 1.0 : 0.0) : 1.0;
				CurrentResponseDetails = string.Empty;

				if (!SuppressScorePosting)
				{
					Scores.PostScore(data, 1.0f, Convert.ToInt32(CurrentScore), NormalizeSimTime((uint)DateTime.Now.Subtract(launchTime).TotalSeconds));
					CourseBrowser.Refresh();
				}

				return;
			}

			var taskScores = string.Empty;

			float percent = 0.0f;
			int numTasks = 0;
			var taskStates = new Hashtable();

			using (var sr = new StreamReader(iniPath))
			{
				string line;
				var bScoreSection = false;
				do
				{
					line = sr.ReadLine();
					if (line != null)
					{
						if (bScoreSection)
						{
							var parts = line.Split('=');
							if (parts.Length == 2)
							{
								switch (parts[0].ToLower())
								{
									// Parsed with en-US formatting so that "75.5" reads as 75.5
									// whatever the user's locale, then divided by 100 to give
									// 0.755.
									case "percent": percent = Convert.ToSingle(parts[1], CultureInfo.GetCultureInfo("en-US")) / 100.0f; break;
									// Sums every value except the last and divides by the last.
									// For example "1,0,1:3" becomes the values 1, 0, 1 and 3,
									// giving 2 / 3 = 0.667. A single value gives 0. Whichever of
									// percent and taskscores appears later in the file sets the
									// final percent.
									case "taskscores":
										taskScores = parts[1];
										string[] scores = parts[1].Replace(":", ",").Split(',');
										if (scores.Length > 1)
										{
											int cur = 0;
											int max = Convert.ToInt32(scores[scores.Length - 1]);
											for (int j = 0; j < scores.Length - 1; j++)
												cur += Convert.ToInt32(scores[j]);

											percent = max == 0 ? 0 : (float)(Convert.ToDouble(cur) / Convert.ToDouble(max));
										}
										else
											percent = 0f;
										break;

									case "tasks": numTasks = Convert.ToInt32(parts[1]); break;
								}
							}
						}
						else
						{
							var parts = line.Split('=');
							if (parts.Length == 2)
								if (parts[0].StartsWith("Task"))
									taskStates[parts[0]] = true;

							bScoreSection = string.Compare("[RESULT]", line, true) == 0;
						}
					}
				}
				while (line != null);
			}

			// Builds one entry per task from 1 to numTasks. An attempted task takes the next
			// comma-separated taskscores entry in order, and any other task gets '*'. For example,
			// tasks=3 with only Task1 seen and taskscores "1,0,0:1" gives "1**". If there are too
			// few entries, indexing throws and the details become null.
			string scores2 = "";
			try
			{
				var parts = taskScores.Split(',');
				for (int i = 0, j = 1; j <= numTasks; j++)
				{
					if (taskStates.ContainsKey("Task" + j))
					{
						scores2 += parts[i];
						i++;
					}
					else
						scores2 += "*"; // task not done
				}
			}
			catch
			{
				scores2 = null;
			}

			CurrentScore = percent;
			CurrentResponseDetails = scores2;

			if (!SuppressScorePosting)
			{
				Scores.PostScore(data, 1.0f, percent, NormalizeSimTime((uint)DateTime.Now.Subtract(launchTime).TotalSeconds), scores2);
				CourseBrowser.Refresh();
			}

			// The ini file is removed after scoring, so the next run of the same simulation starts
			// without it.
			try
			{
				File.Delete(iniPath);
			}
			catch { }
		}

		/// <summary>
		/// For an ObjectDBSim subtype from a network source that has an alternate path, the
		/// simulation runs from a local copy, which the COPY_DISK task creates when the file is
		/// absent. The package's external viewer for the resource type is then started as a
		/// separate process and given the prepared resource. Its submitted response is scored,
		/// posted and shown.
		/// </summary>
		void LaunchRdx()
		{
			string path = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, objectPath);

			string xml;
			using (StreamReader sr = new StreamReader(path))
				xml = sr.ReadToEnd();

			if (string.Compare(Resource.ExtractResourceSubType(xml), "ObjectDBSim", true) == 0 &&
				contentArgs.ContentSource.SourceType == ContentSourceType.Network &&
				!string.IsNullOrEmpty(contentArgs.ContentSource.AlternatePath))
			{
				// For example, with the assembly at "c:\app\bin\x.dll" and path "n:\s\lab1\r.rdx",
				// the local copy is "c:\app\sims\lab1\r.rdx". The copy task gets source "n:\s" and
				// target "c:\app\sims".
				string newPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "sims");
				newPath = Path.Combine(newPath, Path.GetFileName(Path.GetDirectoryName(path)));

				var originalPath = path;
				path = Path.Combine(newPath, Path.GetFileName(path));
				if (!File.Exists(path))
				{
					ThreadStart hideProc = null;
					ThreadStart showProc = null;

					FirstUseWindow fuw = null;
					// This code runs on a worker thread, so the window is created and shown
					// synchronously on the UI thread through the dispatcher.
					Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
					{
						fuw = new FirstUseWindow();
						fuw.Show();
					}));

					AutoResetEvent arEvent = new AutoResetEvent(false);

					Guid guid = Guid.NewGuid();

					string outlineFile = RuntimeData.GetData("CURRENT_OUTLINEFILE") as string;

					string errMessage = null;

					// The progress callback stores the latest message and signals the event when
					// the copy finishes or a message arrives. errMessage is overwritten on each
					// callback, so only the last message is shown. When PerformTask returns false
					// there is no wait, and the window is closed at once.
					bool success = TaskServices.PerformTask(guid, "COPY_DISK", string.Format("outlineFile=\"{0}\" source=\"{1}\" target=\"{2}\"", outlineFile, Path.GetDirectoryName(Path.GetDirectoryName(originalPath)), Path.GetDirectoryName(newPath)),
					delegate(Guid pGuid, int pPercent, bool pFinished, string message)
					{
						errMessage = message;
						if (pFinished || !string.IsNullOrEmpty(message))
							arEvent.Set();
					});

					if (success)
					{
						arEvent.WaitOne();

						Dispatcher.Invoke(DispatcherPriority.Normal, hideProc ?? (hideProc = delegate
						{
							fuw.CanClose = true;
							fuw.Close();

							if (!string.IsNullOrEmpty(errMessage))
							{
								MessageBox.Show("The installation service failed to prepare the simulation.\r\n" + errMessage, "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}));
					}
					else
					{
						Dispatcher.Invoke(DispatcherPriority.Normal, showProc ?? (showProc = delegate
						{
							fuw.CanClose = true;
							fuw.Close();

							if (!string.IsNullOrEmpty(errMessage))
							{
								MessageBox.Show("The installation service (LabSim Configuration and Security Service) is not currently running.\r\n\r\nYou may start this service using the Services control panel applet.", "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
						}));
					}
				}
			}

			// The resource is still built from the XML read at the original path. Only the package
			// directory used below switches to the local copy.
			Resource sim = new SimulationResource(xml);

			string pkgPath = Path.GetDirectoryName(path);

			PackageXml pkg = new PackageXml(Path.Combine(pkgPath, "package.xml"));

			//
			// Standard sim
			//

			ExternalViewer ev = pkg.ExternalViewers.FindExternalViewer("IResourceViewer", sim.ResourceType, sim.ResourceSubType);

			if (ev != null)
			{
				string resViewerPath = Path.Combine(pkgPath, ev.Executable);

				try
				{
					var requestor = new ResourceRequestor();

					// A missing executable only triggers a warning; the launch is still attempted
					// and may fail in the handlers below.
					if (!File.Exists(resViewerPath))
						MessageBox.Show("File not found: " + resViewerPath);

					// The nested handlers report failures differently. A failure while attaching
					// or loading shows the exception message. A failure inside LocalProcess.Launch
					// shows a generic launch message. Anything else in this block shows the full
					// exception.
					try
					{
						IProcess proc = LocalProcess.Launch(resViewerPath, "");

						try
						{
							// The requestor passed below derives from MarshalByRefObject. The
							// viewer's SubmitResponse call therefore reaches this instance across
							// the process boundary.
							IResourceViewer resViewer = (IResourceViewer)proc.RequestInterface(typeof(IResourceViewer));

							if (resViewer != null)
							{
								Context ctx = new Context(Guid.NewGuid());
								ctx.PackagePath = pkgPath;
								Resource res = string.Compare(Resource.ExtractResourceType(xml), "simulation", true) == 0 ? new SimulationResource(xml) : new Resource(xml);

								// Prepare is paired with UnPrepare in the finally block, so the
								// resource is unprepared even if loading or scoring throws.
								res.Prepare(ctx);

								try
								{
									resViewer.LoadResource(res.ToString(), ctx.ToString(), requestor, null);
									// Blocks the worker thread until the viewer process exits.
									// Only after that is the submitted response read.
									proc.WaitForProcessExit();

									if (requestor.ViewerResponse != string.Empty)
									{
										DateTime dt = DateTime.Now;
										TimeSpan ts = dt.Subtract(launchTime);
										var viewerResponse = new ViewerResponse(requestor.ViewerResponse);
										// Uses the viewer's reported time only if it is positive,
										// shorter than the wall-clock time, and within 30 seconds
										// of it. For example, with 600 s elapsed, a reported 590 s
										// is used but a reported 500 s is not.
										if (viewerResponse.Results.Time.Ticks > 0 && viewerResponse.Results.Time < ts && ts.Subtract(viewerResponse.Results.Time).TotalSeconds < 30)
											ts = viewerResponse.Results.Time;

										string scores;
										try
										{
											if (xml.Contains("ObjectDBSim"))
												scores = ResponseDetails.ExtractResponseDetails(false, new ObjectDBSimResource(xml), viewerResponse);
											else
												scores = ResponseDetails.ExtractResponseDetails(false, new ObaseSimResource(xml), viewerResponse);
										}
										catch
										{
											scores = null;
										}

										// The division is in floating point, so a zero
										// PossibleScore gives NaN or infinity rather than
										// throwing.
										CurrentScore = viewerResponse.Results.ActualScore / viewerResponse.Results.PossibleScore;
										CurrentResponseDetails = scores;

										if (!SuppressScorePosting)
										{
											Scores.PostScore(data, 1.0f, viewerResponse.Results.ActualScore / viewerResponse.Results.PossibleScore,
												NormalizeSimTime((uint)ts.TotalSeconds), scores);
											CourseBrowser.Refresh();
										}

										// A relative stylesheet path from package.xml is resolved
										// against the package directory.
										var css = pkg.ReportCss;
										if (!Path.IsPathRooted(css))
											css = Path.Combine(pkgPath, css);

										// Invoke is synchronous, so the worker thread waits while
										// the results window is open. When ViewCorrect is chosen,
										// a second viewer process is started with
										// "Simulation.ViewCorrect" set in the context and awaited
										// inside this UI-thread delegate. If it cannot provide the
										// interface, that process is killed.
										Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
										{
											if (!SuppressShowResults)
											{
												if (SimResultsWindow.ShowResults(res, ctx, viewerResponse, css, data) == SimResultsWindow.ResultsAction.ViewCorrect)
												{
													IProcess p = LocalProcess.Launch(resViewerPath, "");

													if (p != null)
													{
														IResourceViewer rsrcViewer = (IResourceViewer)p.RequestInterface(typeof(IResourceViewer));

														if (rsrcViewer != null)
														{
															ctx["Simulation.ViewCorrect"] = "true";
															rsrcViewer.LoadResource(res.ToString(), ctx.ToString(), requestor, null);
															p.WaitForProcessExit();
														}
														else
															p.KillProcess();

														IDisposable disposableViewer = p as IDisposable;
														if (disposableViewer != null) disposableViewer.Dispose();
													}
												}
											}
										}));
									}

									IDisposable disposableResViewer = proc as IDisposable;
									if (disposableResViewer != null) disposableResViewer.Dispose();
								}
								finally
								{
									res.UnPrepare();
								}
							}
							else
							{
								MessageBox.Show("Resource Builder failed to attach to the Viewer Process.", "Attach Failed",
									MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}

						}
						catch (Exception comEx)
						{
							MessageBox.Show("An exception occurred while attaching to the Viewer Process with message:\n" + comEx.Message, "Attach Exception",
								MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
					catch
					{
						MessageBox.Show("The viewer failed to launch.", "Launch Failure", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.ToString());
				}
			}
		}

		/// <summary>
		/// Runs on the UI thread. Pending preloads and the current download are cancelled before
		/// the simulation form opens. With no contentArgs, objectPath is used without expansion.
		/// The response is read from SilverSimForm after ShowSim returns, and a null response ends
		/// the method without scoring.
		/// </summary>
		void ShowSim()
		{
			// get the sim information
			Allador.Util.ContentRequestQueue.ClearPreloads();
			Allador.Util.ContentRequestQueue.CancelCurrentDownload();

			string path = objectPath;

			if (contentArgs != null)
				path = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, objectPath);

			string pkgPath = Path.GetDirectoryName(path);

			PackageXml pkg = new PackageXml(Path.Combine(pkgPath, "package.xml"));

			//
			// Pass sim data to SilverSim window.
			//

			SilverSimForm.ShowSim(
				pkg.XAP,
				path,
				AllowMinimize);

			//
			// Re-show the application
			//

			ClientUI.ShowApplication();

			//
			// Show the Report
			//

			DateTime dt = DateTime.Now;

			TimeSpan ts = dt.Subtract(launchTime);

			ViewerResponse viewerResponse = SilverSimForm.ViewerResponse;
			if (viewerResponse == null)
				return;

			// A zero reported time is replaced by the wall-clock elapsed time. Otherwise the
			// reported time also becomes the posted time.
			if (viewerResponse.Results.Time.Ticks == 0)
				viewerResponse.Results.Time = ts;
			else
				ts = viewerResponse.Results.Time;

			SilverSimResource ssResource = SilverSimResource.ExtractFromHtml(path);

			var cssPath = pkg.ReportCss;
			if (!Path.IsPathRooted(cssPath))
				cssPath = Path.Combine(pkgPath, cssPath);

			Context ctx = new Context(Guid.NewGuid());
			ctx.PackagePath = pkgPath;
			string scores;

			try
			{
				scores = ResponseDetails.ExtractResponseDetails(ssResource.ReportAllSubtasks, ssResource, viewerResponse);
			}
			catch
			{
				scores = null;
			}

			// ScoreAsPoints changes only CurrentScore; the posted score is always the ActualScore
			// / PossibleScore fraction.
			if (ScoreAsPoints)
				CurrentScore = viewerResponse.Results.ActualScore;
			else
				CurrentScore = viewerResponse.Results.ActualScore / viewerResponse.Results.PossibleScore;

			CurrentResponseDetails = scores;

			if (!SuppressScorePosting)
			{
				Scores.PostScore(data, 1.0f, viewerResponse.Results.ActualScore / viewerResponse.Results.PossibleScore,
					NormalizeSimTime((uint)ts.TotalSeconds), scores);
				CourseBrowser.Refresh();
			}

			if (!SuppressShowResults)
				SimResultsWindow.ShowResults(ssResource, ctx, viewerResponse, cssPath, data);
		}

		public void Stop()
		{
		}

		public void Score()
		{
		}

		/// <summary>
		/// Prints only while the control is visible. The header joins the short date, viewerId, the
		/// node's title and the current product title, and any missing title is left empty.
		/// </summary>
		public void Print()
		{
			if (IsVisible)
			{
				var objName = data.Attributes["title"] != null ? data.Attributes["title"].Value : "";
				var product = RuntimeData.GetData("CURRENT_PRODUCT") as Product;
				var productTitle = product == null ? "" : product.Title;

				browser.ShowPrintDialog("", string.Format("LabSim - {0:d} - {1} {2} - {3}", DateTime.Now, viewerId, objName, productTitle));
			}
		}

		private void bHost_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			// Keeps the host's minimum size two units smaller than bHost's new size in each
			// direction. Values are assigned only when they change.
			if (frmHost.MinWidth != e.NewSize.Width - 2)
				frmHost.MinWidth = e.NewSize.Width - 2;

			if (frmHost.MinHeight != e.NewSize.Height - 2)
				frmHost.MinHeight = e.NewSize.Height - 2;
		}

		private void lLastReport_Click(object sender, EventArgs e)
		{
			ShowLastReport();
		}

		public void ShowLastReport()
		{
			// Does nothing until a report has been generated by UpdateLastReport.
			if (!string.IsNullOrEmpty(lastReportPath))
				SimResultsWindow.ShowResults(lastReportPath, data);
		}

		/// <summary>
		/// Builds an SDF SimulationResource without correct-answer support. The digits starting at
		/// character 5 give a length. Scoring uses "Tasks" when the end of "&lt;tasks&gt;" (its
		/// index + 7) falls before that length, and "None" otherwise; for example, digits "1200"
		/// with "&lt;tasks&gt;" at 300 give 307 &lt; 1200, so "Tasks". If no digit follows,
		/// Convert.ToInt32 of the empty string throws.
		/// </summary>
		private void ReadSdf(out SimulationResource sim, out Context sdfCtx, out string sdfCssPath)
		{
			string path = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, objectPath);

			sdfCtx = new Context(Guid.Empty);
			sdfCtx.PackagePath = Path.GetDirectoryName(path);

			sim = new SimulationResource();
			sim.ResourceSubType = "SDF";
			sim.CorrectAnswerSupported = false;

			string sdfData;
			using (var sr = new StreamReader(path))
				sdfData = sr.ReadToEnd();

			string lens = "";
			for (int i = 5; i < sdfData.Length; i++)
			{
				if (char.IsNumber(sdfData, i))
					lens += sdfData[i];
				else
					break;
			}

			int tasksSectIndex = sdfData.IndexOf("<tasks>");

			sim.ScoringMethod =
				(tasksSectIndex + 7) < Convert.ToInt32(lens)
				? new ScoringMethod("Tasks", "0")
				: new ScoringMethod("None", "0");

			// Replaces the last four characters, so "c:\s\lab.sdf" becomes "c:\s\lab.htm".
			string htmfn = path.Remove(path.Length - 4, 4) + ".htm";

			if (File.Exists(htmfn))
			{
				using (var sr = new StreamReader(htmfn))
					sdfData = sr.ReadToEnd();

				Match nextInclude;

				// Each pass removes the first remaining include comment and inserts the named
				// file's contents in its place; a missing file is simply dropped. File names are
				// resolved against the sim's directory, with '/' changed to '\'. Because inserted
				// text is searched again, nested includes are expanded too.
				do
				{
					nextInclude = nextIncludePattern.Match(sdfData);

					if (nextInclude != null && nextInclude.Groups.Count > 1)
					{
						string inclFile = Path.Combine(Path.GetDirectoryName(path), nextInclude.Groups[1].Captures[0].Value);
						sdfData = sdfData.Remove(nextInclude.Index, nextInclude.Length);

						inclFile = inclFile.Replace('/', '\\');
						if (File.Exists(inclFile))
						{
							using (var sr2 = new StreamReader(inclFile))
							{
								sdfData = sdfData.Insert(nextInclude.Index, sr2.ReadToEnd());
							}
						}
					}
				}
				while (nextInclude != null && nextInclude.Groups.Count > 1);

				sim.Explanation = sdfData;
			}

			// The stylesheet is always the shared ScoreReport.css under the content source root.
			sdfCssPath = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, @"sims\shared\css\ScoreReport.css");
		}

		/// <summary>
		/// Rebuilds an SDF report from stored details, with one detail character per task line
		/// after "&lt;tasks&gt;", within the header length. '*' skips a task and '1' marks it done.
		/// A completable task adds one possible point, plus one actual point when done. A
		/// non-completable task adds a possible point only when its detail is '0'. For example,
		/// tasks A, B (non-completable) and C with details "100" give 1 of 3.
		/// </summary>
		string GenerateSdfLastReport(float lastRequiredScore, float lastActualScore, string lastResponseDetails, int lastSecondsInResource)
		{
			SimulationResource sdfRsrc;
			Context sdfCtx;
			string sdfCssPath;

			ReadSdf(out sdfRsrc, out sdfCtx, out sdfCssPath);

			string path = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, objectPath);

			ViewerResponse viewerResponse = new ViewerResponse(sdfRsrc, sdfCtx);

			viewerResponse.Results.Credit = lastActualScore >= lastRequiredScore ? Credit.MetCredit : Credit.NoCredit;
			viewerResponse.Results.PossibleScore = 0.0f;
			viewerResponse.Results.ActualScore = 0.0f;
			viewerResponse.Results.Time = new TimeSpan(0, 0, lastSecondsInResource);

			string sdfData;
			using (var sr = new StreamReader(path))
				sdfData = sr.ReadToEnd();

			string lens = "";
			for (int i = 5; i < sdfData.Length; i++)
			{
				if (char.IsNumber(sdfData, i))
					lens += sdfData[i];
				else
					break;
			}

			// Only text within the header length is parsed, so content after it is never read as
			// tasks.
			sdfData = sdfData.Substring(0, Convert.ToInt32(lens));

			int tasksIndex = sdfData.IndexOf("<tasks>");
			sdfData = sdfData.Remove(0, tasksIndex + 7);

			int n = 0;
			while (sdfData.Length > 0)
			{
				// Task lines end at '\r'. The last line has no terminator and takes the remaining
				// text.
				int taskEnd = sdfData.IndexOf('\r');
				string task = taskEnd == -1 ? sdfData : sdfData.Substring(0, taskEnd);
				sdfData = taskEnd > -1 ? sdfData.Remove(0, task.Length + 1) : string.Empty;

				// If the details string has fewer characters than there are tasks, this index
				// throws, and the caller's catch leaves lastReportPath unchanged.
				if (lastResponseDetails[n] == '*')
				{
					n++;
					continue;
				}

				// Fields are separated by the \x03 character: the first holds the answer text and
				// the second the points field.
				var parts = task.Split('\x03');
				string answerText = parts[0];
				string points = parts[1];

				// For "_db" answers, the text after "_OverrideTask" and one more character, up to
				// the next '"', replaces the answer. Without that marker the second field is used.
				if (answerText.StartsWith("_db"))
				{
					int oi = answerText.IndexOf("_OverrideTask");
					if (oi > -1)
					{
						answerText = answerText.Remove(0, oi + 14);
						int oi2 = answerText.IndexOf('"');
						if (oi2 > -1)
							answerText = answerText.Substring(0, oi2);
					}
					else
					{
						answerText = task.Split('\x03')[1];
					}
				}

				bool pointVal = true;

				// A '~' at the start of the points field makes the task non-completable and
				// removes the first character of the answer text.
				if (points.StartsWith("~"))
				{
					pointVal = false;
					answerText = answerText.Remove(0, 1);
				}

				AnswerType at = AnswerType.Completable;
				if (!pointVal)
					at = AnswerType.NonCompletable;

				Answer ans = new Answer(Guid.Empty.ToString(), lastResponseDetails[n] == '1' ? 1.0f : 0.0f, 1.0f, lastResponseDetails[n] == '1', at);
				ans.Details = answerText;
				viewerResponse.Results.Answers.Add(ans);

				if (pointVal)
				{
					viewerResponse.Results.PossibleScore += 1.0f;
					if (lastResponseDetails[n] == '1')
						viewerResponse.Results.ActualScore += 1.0f;
				}
				else
				{
					if (lastResponseDetails[n] == '0')
						viewerResponse.Results.PossibleScore += 1.0f;
				}

				n++;
			}

			return ResponseHtml.GenerateHtml(sdfRsrc, sdfCtx, viewerResponse, sdfCssPath, new Hashtable());
		}

		/// <summary>
		/// Changes the process-wide current directory to the package directory before parsing, and
		/// it stays changed after return. The resource type is chosen by whether the raw text
		/// contains "ObjectDBSim". Answers are then rebuilt from the stored details by
		/// ResponseDetails.
		/// </summary>
		string GenerateRdxLastReport(float lastRequiredScore, float lastActualScore, string lastResponseDetails, int lastSecondsInResource)
		{
			string path = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, objectPath);

			var sdfCtx = new Context(Guid.Empty);
			sdfCtx.PackagePath = Path.GetDirectoryName(path);
			Directory.SetCurrentDirectory(sdfCtx.PackagePath);

			string rdxData;
			using (var sr = new StreamReader(path))
				rdxData = sr.ReadToEnd();

			Resource rdxRsrc;

			if (rdxData.Contains("ObjectDBSim"))
			{
				rdxRsrc = new ObjectDBSimResource(rdxData);
			}
			else
			{
				rdxRsrc = new ObaseSimResource(rdxData);
			}

			ViewerResponse viewerResponse = new ViewerResponse(rdxRsrc, sdfCtx);

			viewerResponse.Results.Credit = lastActualScore >= lastRequiredScore ? Credit.MetCredit : Credit.NoCredit;
			viewerResponse.Results.PossibleScore = 0.0f;
			viewerResponse.Results.ActualScore = 0.0f;
			viewerResponse.Results.Time = new TimeSpan(0, 0, lastSecondsInResource);

			// build responses

			ResponseDetails.BuildViewerResponseFromDetails((ITasksResource)rdxRsrc, viewerResponse, lastResponseDetails, false);

			var sdfCssPath = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, @"sims\shared\css\ScoreReport.css");

			return ResponseHtml.GenerateHtml(rdxRsrc, sdfCtx, viewerResponse, sdfCssPath, new Hashtable());
		}

		/// <summary>
		/// Like the RDX report, this sets the process-wide current directory to the package
		/// directory. It reads the SilverSim resource from the page itself and passes the
		/// resource's ReportAllSubtasks setting through when rebuilding the answers.
		/// </summary>
		string GenerateHtmlLastReport(float lastRequiredScore, float lastActualScore, string lastResponseDetails, int lastSecondsInResource)
		{
			string path = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, objectPath);

			var sdfCtx = new Context(Guid.Empty);
			sdfCtx.PackagePath = Path.GetDirectoryName(path);
			Directory.SetCurrentDirectory(sdfCtx.PackagePath);

			SilverSimResource silverRsrc = SilverSimResource.ExtractFromHtml(path);

			ViewerResponse viewerResponse = new ViewerResponse(silverRsrc, sdfCtx);

			viewerResponse.Results.Credit = lastActualScore >= lastRequiredScore ? Credit.MetCredit : Credit.NoCredit;
			viewerResponse.Results.PossibleScore = 0.0f;
			viewerResponse.Results.ActualScore = 0.0f;
			viewerResponse.Results.Time = new TimeSpan(0, 0, lastSecondsInResource);

			// build responses

			ResponseDetails.BuildViewerResponseFromDetails(silverRsrc, viewerResponse, lastResponseDetails, silverRsrc.ReportAllSubtasks);

			var cssPath = Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, @"sims\shared\css\ScoreReport.css");

			return ResponseHtml.GenerateHtml(silverRsrc, sdfCtx, viewerResponse, cssPath, new Hashtable());
		}

		/// <summary>
		/// Only a Retrieved status stores the args and queues ContentLoaded on the dispatcher.
		/// Every status is passed to ViewerFactory.DoProgress.
		/// </summary>
		void OnHandleRetrievedContent(ContentHandlerArgs args)
		{
			if (args.RetrievalStatus == Allador.Util.RetrievalStatus.Retrieved)
			{
				this.contentArgs = args;
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(ContentLoaded));
			}

			ViewerFactory.DoProgress(this, args);
		}

		void OnLoadFilePathContent(ContentHandlerArgs args)
		{
			ViewerFactory.DoProgress(this, args);

			// Any status except NotFound moves on to the next queued file, or to showing the
			// scenario page when the queue is empty.
			if (args.RetrievalStatus != Allador.Util.RetrievalStatus.NotFound)
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(LoadFilePathContent));
			}
		}

		/// <summary>
		/// Handed to the external viewer process, which reports back through it. SubmitResponse
		/// stores the response that LaunchRdx reads after the viewer exits, and an empty string
		/// means no response was submitted.
		/// </summary>
		class ResourceRequestor : MarshalByRefObject, IResourceRequestor
		{
			string viewerResponse = string.Empty;

			public string ViewerResponse
			{
				get { return viewerResponse; }
			}

			public void NotifySimClosing()
			{
			}

			public void SubmitResponse(string viewerResponse)
			{
				this.viewerResponse = viewerResponse;
			}
		}
	}
}
