using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Allador.Util;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// Serves files from memory on 127.0.0.1, with byte ranges; Stall holds every range after its
	/// first half until it is set.
	/// </summary>
	class TestHttpServer : IDisposable
	{
		/// <summary>
		/// Keyed by the absolute URL path, with a leading slash.
		/// </summary>
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		/// <summary>
		/// Holds every Range header in arrival order, so a test can check where a resumed request
		/// started.
		/// </summary>
		public readonly ConcurrentQueue<string> Ranges = new ConcurrentQueue<string>();
		public ManualResetEvent Stall;
		public readonly string Url;
		readonly HttpListener listener = new HttpListener();

		public TestHttpServer()
		{
			// Port 0 lets the system choose a free port. It is released again so HttpListener can
			// bind it.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			listener.Prefixes.Add(Url);
			listener.Start();
			// Each request is served on the thread pool so a stalled range does not block the
			// others. GetContext throws once the listener is closed, which ends the loop.
			new Thread(() => { try { while (true) { HttpListenerContext c = listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => Serve(c)); } } catch { } }) { IsBackground = true }.Start();
		}

		void Serve(HttpListenerContext c)
		{
			try
			{
				if (!Files.TryGetValue(c.Request.Url.AbsolutePath, out byte[] body))
				{
					c.Response.StatusCode = 404;
					c.Response.Close();
					return;
				}
				string range = c.Request.Headers["Range"];
				if (range != null)
				{
					Ranges.Enqueue(range);
					// Reads only the "bytes=start-end" form: Substring(6) drops "bytes=", and an
					// empty end means the last byte. For example, "bytes=100-" on 300000 bytes
					// serves bytes 100 to 299999, which is 299900 bytes.
					string[] bounds = range.Substring(6).Split('-');
					long start = long.Parse(bounds[0]), stop = bounds[1].Length > 0 ? long.Parse(bounds[1]) : body.Length - 1;
					body = body.Skip((int)start).Take((int)(stop - start + 1)).ToArray();
					c.Response.StatusCode = 206;
				}
				// The full slice length is declared before any write, so a client cut off during
				// the stall sees a short body.
				c.Response.ContentLength64 = body.Length;
				// Only the first half is written and flushed before the stall, so the client
				// already holds part of the range when a test cancels it.
				c.Response.OutputStream.Write(body, 0, body.Length / 2);
				c.Response.OutputStream.Flush();
				if (range != null)
					Stall?.WaitOne();
				c.Response.OutputStream.Write(body, body.Length / 2, body.Length - body.Length / 2);
				c.Response.Close();
			}
			catch { }
		}

		/// <summary>
		/// Serves the file with the metadata file the retriever asks for beside it.
		/// </summary>
		public string Add(string path, byte[] body, string metadata)
		{
			Files[path] = body;
			// The metadata goes under the path GetMetadataFilename gives for the file's own URL,
			// so the retriever finds it beside the file.
			Files[new Uri(FileMetadata.GetMetadataFilename(Url + path.TrimStart('/'))).AbsolutePath] = System.Text.Encoding.ASCII.GetBytes(metadata);
			return Url + path.TrimStart('/');
		}

		public void Dispose()
		{
			// Releases any handler still waiting before the listener closes.
			Stall?.Set();
			listener.Close();
		}
	}

	public class WebRetrieverTests
	{
		static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		/// <summary>
		/// The metadata is taken from a real file with the same bytes, so its checksum matches what
		/// is served.
		/// </summary>
		static string MetadataOf(byte[] body)
		{
			string file = Path.Combine(NewFolder(), "body");
			File.WriteAllBytes(file, body);
			return FileMetadata.CreateFromFile(file).ToString();
		}

		/// <summary>
		/// Returns the first error, or null once the retriever reports it is done.
		/// </summary>
		static Exception Run(WebRetriever retriever)
		{
			Exception error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			// Only the first error is kept. Done is set by an error, or by progress once the
			// retriever reports Done.
			retriever.DownloadError += (s, e) => { error = error ?? e.Exception; done.Set(); };
			retriever.DownloadProgress += (s, e) => { if (retriever.Done) done.Set(); };
			retriever.BeginDownload();
			// A one-minute limit makes a hung download fail the test instead of blocking it.
			Assert.True(done.WaitOne(60000));
			return error;
		}

		[Fact]
		public void DownloadResumesWhereACanceledOneStopped()
		{
			// i * 7 wraps modulo 256, so the content varies along the file and a resume at the
			// wrong offset changes the result.
			byte[] body = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
			string target = Path.Combine(NewFolder(), "big.bin");
			using (TestHttpServer server = new TestHttpServer())
			{
				Uri uri = new Uri(server.Add("/dl/big.bin", body, MetadataOf(body)));
				// The stall is armed before the first download starts, so its range requests hang
				// after half of each is sent.
				server.Stall = new ManualResetEvent(false);
				WebRetriever first = new WebRetriever(null, uri, target, 1);
				ManualResetEvent half = new ManualResetEvent(false);
				// Cancels once at least 100000 bytes have arrived, while the server still holds
				// back the second half of each range.
				first.DownloadProgress += (s, e) => { if (e.BytesRetrieved >= 100000) half.Set(); };
				first.BeginDownload();
				Assert.True(half.WaitOne(30000));
				first.Cancel();
				// Lets the canceled request's handler finish before the second retriever starts.
				server.Stall.Set();

				Assert.Null(Run(new WebRetriever(null, uri, target, 4)));
				Assert.Equal(body, File.ReadAllBytes(target));
				// At least one request began past byte 0, showing the second download resumed
				// instead of fetching everything again.
				Assert.Contains(server.Ranges, r => !r.StartsWith("bytes=0-"));
			}
		}

		[Fact]
		public void DownloadedPackageIsUnpackedBesideIt()
		{
			string source = NewFolder();
			Directory.CreateDirectory(Path.Combine(source, "pkg", "sub"));
			File.WriteAllText(Path.Combine(source, "pkg", "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(source, "pkg", "sub", "b.txt"), "beta");
			string zip = Path.Combine(NewFolder(), "pkg.zip");
			CourseSetup.BuildZip(source + Path.DirectorySeparatorChar, new[] { "pkg" }, zip);
			byte[] body = File.ReadAllBytes(zip);
			string root = NewFolder();
			Directory.CreateDirectory(Path.Combine(root, "pkg"));
			using (TestHttpServer server = new TestHttpServer())
				Assert.Null(Run(new WebRetriever(null, new Uri(server.Add("/dl/pkg.zip", body, MetadataOf(body))), Path.Combine(root, "pkg", "pkg.zip"))));
			Assert.Equal("alpha", File.ReadAllText(Path.Combine(root, "pkg", "a.txt")));
			Assert.Equal("beta", File.ReadAllText(Path.Combine(root, "pkg", "sub", "b.txt")));
			Assert.True(WebRetriever.VerifyUnzippedFiles(Path.Combine(root, "pkg", "pkg.zip")));
		}

		[Fact]
		public void BadChecksumIsReportedAndTheFileSetAside()
		{
			byte[] body = new byte[5000];
			string metadata = MetadataOf(body);
			string target = Path.Combine(NewFolder(), "f.bin");
			using (TestHttpServer server = new TestHttpServer())
			{
				// Everything before the first comma becomes CRC=1 and the rest of the metadata is
				// kept, so only the checksum disagrees with the body.
				Exception error = Run(new WebRetriever(null, new Uri(server.Add("/f.bin", body, "CRC=1" + metadata.Substring(metadata.IndexOf(',')))), target));
				Assert.Contains("invalid", error.Message);
			}
			// The failed download does not stay under the target name; it is kept with the faulted
			// extension.
			Assert.False(File.Exists(target));
			Assert.True(File.Exists(target + TranslationPrefixes.ItemFaultedTempExtension));
		}

		[Fact]
		public void BadChecksumOnRedownloadKeepsTheOldTarget()
		{
			byte[] body = new byte[5000];
			string metadata = MetadataOf(body);
			string target = Path.Combine(NewFolder(), "f.bin");
			File.WriteAllText(target, "old");
			using (TestHttpServer server = new TestHttpServer())
				Assert.NotNull(Run(new WebRetriever(null, new Uri(server.Add("/f.bin", body, "CRC=1" + metadata.Substring(metadata.IndexOf(',')))), target)));
			// A target that existed before is left untouched when the new download fails its
			// checksum.
			Assert.Equal("old", File.ReadAllText(target));
		}
	}

	/// <summary>
	/// In-memory settings; a name never set returns null.
	/// </summary>
	class TestSettings : DalviLin.Runtime.ISettings
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>();
		public string GetSetting(string name) { return values.TryGetValue(name, out string v) ? v : null; }
		public void SetSetting(string name, string value) { values[name] = value; }
		public string DatabaseFolderName { get { return "database"; } }
	}

	public class WebCacheTests
	{
		[Fact]
		public void OldestFilesAreEvictedPastTheCap()
		{
			// The cache reads its cap from Settings.Current, so each test installs its own.
			DalviLin.Runtime.Settings.Current = new TestSettings();
			DalviLin.Runtime.Settings.Current.SetSetting("MaxCacheSize", "1");
			WebCache.Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			string[] files = Enumerable.Range(0, 3).Select(i => Path.Combine(WebCache.Root, Path.GetRandomFileName())).ToArray();
			foreach (string file in files)
				File.WriteAllText(file, "x");
			Guid oldGroup = Guid.NewGuid(), group = Guid.NewGuid();
			try
			{
				// The declared sizes, not the one-byte contents, are what count: 150 + 60 + 900
				// MiB is 1110 MiB, and dropping only the oldest leaves 960 MiB.
				WebCache.AddFileToCache(files[0], oldGroup, 150 << 20);
				// The pauses keep the add times apart so files[0] is the oldest.
				Thread.Sleep(20);
				WebCache.AddFileToCache(files[1], group, 60 << 20);
				WebCache.SetFileCRC(Path.GetFileName(files[1]), "123");
				Assert.Equal("123", WebCache.GetFileCRC(Path.GetFileName(files[1])));
				Thread.Sleep(20);
				WebCache.AddFileToCache(files[2], group, 900 << 20);
				// Eviction may finish later, so this waits up to 10 seconds (100 × 100 ms).
				for (int i = 0; i < 100 && File.Exists(files[0]); i++)
					Thread.Sleep(100);
				Assert.False(File.Exists(files[0]));
				Assert.True(File.Exists(files[1]) && File.Exists(files[2]));
			}
			finally
			{
				WebCache.UnCacheFile(Path.GetFileName(files[0]));
				WebCache.UnCacheFile(Path.GetFileName(files[1]));
			}
			// Uncaching also deletes the file from disk.
			Assert.False(File.Exists(files[1]));
		}

		[Fact]
		public void UnCachingAnUngroupedFileKeepsTheOthers()
		{
			DalviLin.Runtime.Settings.Current = new TestSettings();
			WebCache.Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			string[] files = Enumerable.Range(0, 2).Select(i => Path.Combine(WebCache.Root, Path.GetRandomFileName())).ToArray();
			foreach (string file in files)
			{
				File.WriteAllText(file, "x");
				// Added without a group.
				WebCache.AddFileToCache(file, 1);
			}
			WebCache.UnCacheFile(Path.GetFileName(files[0]));
			Assert.False(File.Exists(files[0]));
			Assert.True(File.Exists(files[1]));
			WebCache.UnCacheFile(Path.GetFileName(files[1]));
		}
	}

	public class CourseSetupTests
	{
		[Fact]
		public void PatchInstallsTrackedFilesThatUninstallRemoves()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			Directory.CreateDirectory(Path.Combine(dir, "src", "sub"));
			File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "a");
			File.WriteAllText(Path.Combine(dir, "src", "sub", "b.txt"), "b");
			string zip = Path.Combine(dir, "patch.zip"), target = Path.Combine(dir, "course");
			// Recursive with no filter, so entries are paths relative to src.
			new FastZip().CreateZip(zip, Path.Combine(dir, "src"), true, null);
			Guid patch = Guid.NewGuid();
			List<string> reports = new List<string>();
			TaskServices.TaskCallback callback = (id, progress, done, result) => reports.Add(progress + " " + done + " " + result);
			using (CourseFiles courseFiles = new CourseFiles(Path.Combine(dir, "data")))
			{
				// Installing unpacks into target, deletes the zip, and records both files under
				// c.xml and the patch id for target.
				CourseSetup.InstallPatch(Guid.NewGuid(), new[] { "c.xml" }, courseFiles, zip, target, patch, callback);
				Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
				Assert.False(File.Exists(zip));
				Assert.Equal(2, courseFiles.GetInstalledFiles("c.xml", target).Count);
				Assert.True(courseFiles.IsPatchInstalled(patch, target));

				CourseSetup.UninstallCourse(Guid.NewGuid(), "c.xml", target, courseFiles, callback);
				// Uninstall removes the tracked files and the emptied subfolder, and forgets the
				// patch.
				Assert.False(Directory.Exists(Path.Combine(target, "sub")));
				Assert.False(File.Exists(Path.Combine(target, "a.txt")));
				Assert.Empty(courseFiles.GetInstalledFiles("c.xml", target));
				Assert.False(courseFiles.IsPatchInstalled(patch, target));
			}
			// Each call reports once: finished, at 100, with an empty result.
			Assert.Equal(new[] { "100 True ", "100 True " }, reports);
		}
	}

	/// <summary>
	/// One side of the task queue, in its own application domain as in its own process.
	/// </summary>
	public class TaskSide : MarshalByRefObject
	{
		public void Serve() { TaskServices.StartTaskMonitor(Serve); }
		public void Stop() { TaskServices.StopTaskMonitor(); }

		/// <summary>
		/// Returns the last progress and the result the requester's callback got.
		/// </summary>
		public string Request(string command, string parameters)
		{
			ManualResetEvent done = new ManualResetEvent(false);
			string last = null;
			// PerformTask returns false when no servicer is running.
			if (!TaskServices.PerformTask(Guid.NewGuid(), command, parameters, (id, progress, finished, result) =>
			{
				last = progress + " " + result;
				if (finished)
					done.Set();
			}))
				return "no servicer";
			return done.WaitOne(30000) ? last : "timeout";
		}

		/// <summary>
		/// Sends two updates: 50, then done at 100 with the command and parameters echoed as the
		/// result.
		/// </summary>
		static void Serve(Task task)
		{
			task.Progress = 50;
			task.Update();
			task.Progress = 100;
			task.Done = true;
			task.Result = task.Command + " " + task.Parameters;
			task.Update();
		}

		internal static TaskSide In(AppDomain domain)
		{
			// Creates the object inside domain and returns a proxy to it, since TaskSide is a
			// MarshalByRefObject.
			return (TaskSide)domain.CreateInstanceAndUnwrap(typeof(TaskSide).Assembly.FullName, typeof(TaskSide).FullName);
		}
	}

	public class TaskServicesTests
	{
		[Fact]
		public void RequestedTaskIsServedWithProgressAndResult()
		{
			// Separate domains give requester and servicer their own static TaskServices state, as
			// separate processes would have.
			AppDomain servicerDomain = AppDomain.CreateDomain("servicer", null, AppDomain.CurrentDomain.SetupInformation);
			AppDomain requesterDomain = AppDomain.CreateDomain("requester", null, AppDomain.CurrentDomain.SetupInformation);
			TaskSide servicer = TaskSide.In(servicerDomain), requester = TaskSide.In(requesterDomain);
			// The servicer must be running before the request, or Request returns "no servicer".
			servicer.Serve();
			try
			{
				Assert.Equal("100 COPY_DISK a b", requester.Request("COPY_DISK", "a b"));
			}
			finally
			{
				// Both monitors are stopped before their domains are unloaded.
				requester.Stop();
				servicer.Stop();
				AppDomain.Unload(requesterDomain);
				AppDomain.Unload(servicerDomain);
			}
		}
	}
}
