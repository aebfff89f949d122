using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DalviLin.Tests
{
	// Runs the install helper the way the installer does: as its own process, with relative paths
	// under a working folder the test makes ('/' separates the switches, so no path may hold one).
	public class InstallHelperTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "ih" + Guid.NewGuid().ToString("N"));

		public InstallHelperTests()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "inst"));
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		int Run(string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DalviLin.InstallHelper.exe") + "\" " + args);
			psi.UseShellExecute = false;
			psi.RedirectStandardError = true;
			psi.WorkingDirectory = _dir;
			// Pointing TMPDIR at the work folder makes the helper's temp path the work folder,
			// which is where the clean test puts _OrbisStartup.exe.
			psi.EnvironmentVariables["TMPDIR"] = _dir;
			using (Process p = Process.Start(psi))
			{
				// Standard error is read to the end before waiting; otherwise a full pipe could
				// block the helper and the wait would never return.
				p.StandardError.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		[Fact]
		public void StartProcessRunsAFileUnderTheInstallPath()
		{
			File.WriteAllText(Path.Combine(_dir, "inst", "run.sh"), "#!/bin/sh\ntouch started.txt\n");
			Process.Start("chmod", "+x " + Path.Combine(_dir, "inst", "run.sh")).WaitForExit();

			Assert.Equal(0, Run("/startProcess=run.sh /installPath=inst"));
			// The started script runs on its own, so this waits up to 5 s (50 × 100 ms) for its
			// file.
			for (int i = 0; i < 50 && !File.Exists(Path.Combine(_dir, "started.txt")); i++)
				System.Threading.Thread.Sleep(100);
			Assert.True(File.Exists(Path.Combine(_dir, "started.txt")));
		}

		[Fact]
		public void CleanRemovesUpdatesAndInstallerFile()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "inst", "OrbisUpdates"));
			File.WriteAllText(Path.Combine(_dir, "inst", "OrbisUpdates", "a.___"), "");
			File.WriteAllText(Path.Combine(_dir, "_OrbisStartup.exe"), "");
			File.WriteAllText(Path.Combine(_dir, "inst", "keep.txt"), "");

			Assert.Equal(0, Run("/installPath=inst /clean /replaceOnlineCacheWithLocal"));
			Assert.False(Directory.Exists(Path.Combine(_dir, "inst", "OrbisUpdates")));
			Assert.False(File.Exists(Path.Combine(_dir, "_OrbisStartup.exe")));
			// Only the update folder and the installer file go; other files in the install path
			// stay.
			Assert.True(File.Exists(Path.Combine(_dir, "inst", "keep.txt")));
		}

		[Fact]
		public void KillProcessesEndsEachNamedProcess()
		{
			string name = "ih" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// A copy of sleep under a unique name makes sure the helper kills only this process.
			File.Copy("/bin/sleep", Path.Combine(_dir, name));
			Process.Start("chmod", "+x " + Path.Combine(_dir, name)).WaitForExit();
			using (Process sleeper = Process.Start(Path.Combine(_dir, name), "60"))
			{
				for (int i = 0; i < 100 && Process.GetProcessesByName(name).Length == 0; i++)
					System.Threading.Thread.Sleep(100);
				// A name with no running process does not make the run fail.
				Assert.Equal(0, Run("/killProcesses=nosuchprocess," + name));
				Assert.True(sleeper.WaitForExit(10000));
			}
		}

		[Fact]
		public void SwitchWithoutValueEndsTheRun()
		{
			Assert.NotEqual(0, Run("/startProcess"));
		}
	}
}
