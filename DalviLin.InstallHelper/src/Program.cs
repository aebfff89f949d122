/*
 * Runs install and cleanup actions chosen by switches on the command line. Main joins the
 * arguments with spaces and splits the result on '/', so each segment is one switch of the form
 * name or name=value. It reads installPath in a first pass and then dispatches every segment by
 * name. The actions launch an uninstall tool found through the registry, start a service and copy
 * files into a root folder stored in the registry, start a process, clear Offline attributes, kill
 * processes, and delete files and folders. Most steps swallow their own exceptions, so a failed
 * step does not stop the next one.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;
using Microsoft.Win32;

namespace DalviLin.InstallHelper
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			string cmdlineInput = string.Empty;
			foreach (string s in args)
				cmdlineInput += s + " ";

			// Rejoining first keeps a value that was split into several arguments in one segment:
			// ["/installPath=C:\My", "App", "/clean"] becomes "/installPath=C:\My App /clean ",
			// then "", "installPath=C:\My App " and "clean ".
			args = cmdlineInput.Split('/');

			string installPath = string.Empty;
			// This runs as its own pass before dispatch, so switches that need installPath work
			// whatever their order. Substring(12) drops the 12 characters of "installPath=". If
			// the switch appears more than once, the last one wins.
			foreach (string arg in args)
				if (arg.StartsWith("installPath="))
					installPath = arg.Substring(12).Trim();

			foreach (string arg in args)
			{
				string[] argInput = arg.Trim().Split('=');

				// The empty leading segment and the installPath segment match no case and are
				// skipped.
				switch (argInput[0])
				{
					case "deletePartisCache":
						try
						{
							// If the first key is missing, the key under wow6432node is tried.
							RegistryKey productsKey = Registry.LocalMachine.OpenSubKey("Software\\ValroDex Products and Services", false) ??
								Registry.LocalMachine.OpenSubKey("Software\\wow6432node\\ValroDex Products and Services", false);
							if (productsKey != null)
							{
								string acceleratorInstallPath = (string)productsKey.GetValue("Accelerator_InstallPath");
								var processStartInfo = new ProcessStartInfo(Path.Combine(acceleratorInstallPath, @"Partis\PartisConfig.exe"), "/uninstall");
								var process = Process.Start(processStartInfo);
								// Waits at most one hour, which is 3,600,000 ms.
								if (process != null)
									process.WaitForExit((int)TimeSpan.FromHours(1).TotalMilliseconds);
							}
						}
						catch { }
						break;

					case "restartClient":
						string fullInstallPath = argInput[1];
						// restart client service
						try
						{
							var controller = new ServiceController("DalviLin.Services");
							controller.Start();
						}
						catch { }

						// write install path to registry
						try
						{
							var root = Registry.LocalMachine.CreateSubKey(@"Software\ValroDex");
							string legacyRoot = (string)root.GetValue("ROOT");
							// ROOT is written only when it is absent, and an existing value is
							// kept. A trailing backslash is added, so "C:\App" is stored as
							// "C:\App\".
							if (legacyRoot == null)
							{
								legacyRoot = fullInstallPath;
								if (!legacyRoot.EndsWith("\\"))
									legacyRoot += "\\";
								root.SetValue("ROOT", legacyRoot);
							}

							// copy CMI files
							InstallCMIFile(fullInstallPath, legacyRoot, "_SAStudent.exe");
							InstallCMIFile(fullInstallPath, legacyRoot, "SAStudent.exe");
							InstallCMIFile(fullInstallPath, legacyRoot, "_OnlineCDStart.exe");
							InstallCMIFile(fullInstallPath, legacyRoot, "OnlineCDStart.exe");
						}
						catch { }

						// remove the .___ files in the OrbisUpdates folder in case they got extracted during a sysvol refresh pull operation
						try
						{
							// Matches only files directly in OrbisUpdates, not in its subfolders.
							string[] updateFiles = Directory.GetFiles(Path.Combine(fullInstallPath, "OrbisUpdates"), "*.___");
							foreach (string file in updateFiles)
								File.Delete(file);
						}
						catch { }
						break;

					case "startProcess":
						string processPath = Path.Combine(installPath, argInput[1]);
						Process.Start(processPath);
						break;

					case "replaceOnlineCacheWithLocal":
						RemoveOfflineFlags(installPath);
						break;

					case "killProcesses":
						if (!string.IsNullOrEmpty(argInput[1]))
						{
							// Each name is trimmed. An exception while handling one name skips its
							// remaining instances and moves on to the next name.
							string[] killProcesses = argInput[1].Split(',');
							try
							{
								foreach (string processName in killProcesses)
								{
									try
									{
										var processesToKill = Process.GetProcessesByName(processName.Trim());
										foreach (Process p in processesToKill)
										{
											p.Kill();
											p.WaitForExit();
										}
									}
									catch { }
								}
							}
							catch { }
						}
						break;

					case "clean":
						// clean course files
						try
						{
							string servicesExe = Path.Combine(installPath, @"Orbis\DalviLin.Services.exe");
							if (File.Exists(servicesExe))
							{
								// Waits for the cleanup run to finish before the folders below are
								// deleted.
								var proc = Process.Start(servicesExe, "cleanCourseFiles");
								proc.WaitForExit();
							}
						}
						catch { }

						// remove installer file
						try
						{
							string installerFilePath = Path.Combine(Path.GetTempPath(), "_OrbisStartup.exe");
							if (File.Exists(installerFilePath))
								File.Delete(installerFilePath);
						}
						catch { }

						// wipe ProgramData\ValroDex folder
						try
						{
							string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
							string orbisData = Path.Combine(programData, "ValroDex");
							if (Directory.Exists(orbisData))
								Directory.Delete(orbisData, true);
						}
						catch { }

						// remove OrbisUpdates folder
						try
						{
							string orbisUpdatesFolder = Path.Combine(installPath, "OrbisUpdates");
							if (Directory.Exists(orbisUpdatesFolder))
								Directory.Delete(orbisUpdatesFolder, true);
						}
						catch { }

                        // remove local task list files
                        try
                        {
                            string localTaskListDb = Path.Combine(installPath, @"Orbis\OrbisLocalTasks.db");
                            if (File.Exists(localTaskListDb))
                                File.Delete(localTaskListDb);
                        }
                        catch { }
						break;
				}
			}
		}

        /// <summary>
        /// Clears the Offline attribute on every file under path. It recurses depth first, handling
        /// subdirectories before the files of the current level. Each call catches its own
        /// exceptions, so a failing subdirectory does not stop its parent. An error at the current
        /// level skips the rest of that level.
        /// </summary>
        private static void RemoveOfflineFlags(string path)
        {
	        try
	        {
		        string[] directories = Directory.GetDirectories(path);
		        foreach (var dir in directories)
			        RemoveOfflineFlags(dir);

		        string[] files = Directory.GetFiles(path);
		        foreach (string file in files)
		        {
			        FileAttributes attrs = File.GetAttributes(file);
			        if ((attrs & FileAttributes.Offline) == FileAttributes.Offline)
			        {
				        // Only the Offline bit is cleared, and all other attributes are kept.
				        attrs &= ~FileAttributes.Offline;
				        File.SetAttributes(file, attrs);
			        }
		        }
	        }
	        catch
	        { }
        }

		/// <summary>
		/// Copies installDir\cmi\filename over legacyRoot\cmi\filename and creates the cmi folder
		/// first. Setting an existing target to Normal beforehand stops a read-only target from
		/// blocking the overwrite.
		/// </summary>
		private static void InstallCMIFile(string installDir, string legacyRoot, string filename)
		{
			try
			{
				Directory.CreateDirectory(Path.Combine(legacyRoot, "cmi"));

				if (File.Exists(Path.Combine(legacyRoot, @"cmi\" + filename)))
					File.SetAttributes(Path.Combine(legacyRoot, @"cmi\" + filename), FileAttributes.Normal);

				File.Copy(Path.Combine(installDir, @"cmi\" + filename), Path.Combine(legacyRoot, @"cmi\" + filename), true);
			}
			catch
			{ }
		}
	}
}
