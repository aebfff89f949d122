using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using FTPLib;

using GlobalCommon.IO;

using ICSharpCode.SharpZipLib.Zip;

namespace Allador.Util
{
	public static class CourseSetup
	{
		// Used for FTP connections
		readonly static Hashtable FTPConnections = new Hashtable();
		readonly static Regex ExtractFolderRegex = new Regex(@"^(.+[/]|[/])([^/]+)$");

		/// <summary>
		/// Copies every file under source into target and records each file against outlineFile in
		/// courseFiles. Progress goes through callback, and the last call has completed = true with
		/// any error text.
		/// </summary>
		public static void CopyDisk(Guid taskId, string outlineFile, string source, string target, CourseFiles courseFiles, TaskServices.TaskCallback callback)
		{
			bool addNotice = false;
			// Only applies when the requested target contains "Authorware" or "Orbis". Any other
			// target is used as given even for a legacy course.
			if (LegacyCourses.IsLegacyCourse(outlineFile) && (target.Contains("Authorware") || target.Contains("Orbis")))
			{
				// Legacy courses don't work unless installed on root of drive
				target = Path.Combine(Path.GetPathRoot(target), Paths.CourseDirName);
				addNotice = true;
			}

			int progress = 0;
			string ex = string.Empty;

			courseFiles.BeginTransaction();
			try
			{
				// The source drive is locked for the whole copy, and the finally block releases it
				// even if listing or copying throws.
				IntPtr lockPtr = DriveControl.LockDrive(Path.GetPathRoot(source).TrimEnd('\\'));
				try
				{
					List<FileInfo> copyFiles = new List<FileInfo>();
					long totalCopySize = 0;

					// Put these files first because when these exist the course knows that
					// copying is completed and ready to be run (courses can run while still copying)
					string imageFolder = source + "\\Image";
					if (Directory.Exists(imageFolder))
						GetFilesRecursive(imageFolder, copyFiles, ref totalCopySize);

					string metadataFile = source + "\\Orbis.Metadata";
					if (File.Exists(metadataFile))
					{
						var info = new FileInfo(metadataFile);
						copyFiles.Add(info);
						totalCopySize += info.Length;
					}

					GetFilesRecursive(source, copyFiles, ref totalCopySize);

					int refresh = Environment.TickCount;
					long copySize = 0;

					foreach (FileInfo fi in copyFiles)
					{
						string fileToCopyRelPath = Paths.ExtractRelativePath(source, fi.FullName);
						// When the file came from outside source (the Image folder or the metadata
						// file, which are listed first), its path is taken relative to the parent
						// of source instead.
						if (fileToCopyRelPath == fi.FullName)
							fileToCopyRelPath = Paths.ExtractRelativePath(Path.GetDirectoryName(source), fi.FullName);

						string fileToCopyCopyPath = Path.Combine(target, fileToCopyRelPath);
						Directory.CreateDirectory(Path.GetDirectoryName(fileToCopyCopyPath));
						try
						{
							// Copies only when the target is missing or older than the source.
							// Every file is still marked for cleanup, so files already present
							// from an earlier install are tracked under this outline too.
							if (!File.Exists(fileToCopyCopyPath) || fi.LastWriteTime > FileMetadata.GetLastWriteTime(fileToCopyCopyPath))
							{
								// Files exist that need to be replaced (read-only)
								if (File.Exists(fileToCopyCopyPath))
									File.SetAttributes(fileToCopyCopyPath, FileAttributes.Normal);
								File.Copy(fi.FullName, fileToCopyCopyPath, true);
							}

							// Clear the read-only attribute since we will be deleting these files later.
							File.SetAttributes(fileToCopyCopyPath, FileAttributes.Normal);

							// Remember where we install
							courseFiles.MarkFileForCleanup(outlineFile, target, fileToCopyCopyPath);
						}
						catch (Exception exc)
						{
							ex = exc.Message;
							// Leaves the loop with ex set. The transaction is still committed
							// below, and the final callback reports ex with the progress reached
							// so far.
							break; // We want to rollback the transaction
						}

						copySize += fi.Length;

						// Reports progress at most once every 5 seconds. Math.Abs keeps this
						// working when TickCount wraps negative after about 24.9 days of uptime.
						if (Math.Abs(Environment.TickCount - refresh) > 5000)
						{
							// Example: 30 MB copied of 120 MB total gives (30/120)*100 = 25. If
							// totalCopySize is 0, the double division gives NaN, and the int cast
							// of that is undefined.
							progress = (int)Math.Truncate((Convert.ToDouble(copySize) / Convert.ToDouble(totalCopySize)) * 100);
							if (callback != null)
								callback(taskId, progress, false, ex);

							refresh = Environment.TickCount;
						}
					}

					// Delete the Sim Source and Test Source files that were copied from all training discs
					try
					{
						// Removes the per-course Sim and Test zips from the install. Failures are
						// ignored because the files are not needed.
						string zipFile = Path.Combine(target, "Sim\\" + Path.ChangeExtension(outlineFile, "zip"));
						if (File.Exists(zipFile))
							File.Delete(zipFile);
					}
					catch
					{
						// Ignore
					}

					// Delete the Test Source/Test Delta files that were copied from all training discs
					try
					{
						string zipFile = Path.Combine(target, "Test\\" + Path.ChangeExtension(outlineFile, "zip"));
						if (File.Exists(zipFile))
							File.Delete(zipFile);
					}
					catch
					{
						// Ignore
					}
				}
				finally
				{
					DriveControl.UnlockDrive(lockPtr);
				}

				courseFiles.CommitTransaction();

				if (string.IsNullOrEmpty(ex))
					progress = 100;
				// target is appended straight after the period with no space in between.
				if (addNotice && string.IsNullOrEmpty(ex))
					ex = "Course installed to the root folder of the drive." + target;
				if (callback != null)
					callback(taskId, progress, true, ex);
			}
			catch (Exception exc)
			{
				courseFiles.RollbackTransaction();
				ex = exc.Message;
				if (callback != null)
					callback(taskId, progress, true, ex);
			}
		}

		/// <summary>
		/// Extracts sourceZip over targetPath, deletes the zip and records patchGuid for each
		/// outline. It all runs in one transaction, so a failure rolls back the file records.
		/// </summary>
		public static void InstallPatch(Guid taskId, IEnumerable<string> outlineFiles, CourseFiles courseFiles, string sourceZip, string targetPath, Guid patchGuid, TaskServices.TaskCallback callback)
		{
			int progress = 0;
			string ex = string.Empty;

			courseFiles.BeginTransaction();
			try
			{
				// No progress - future content update will have this though
				Unzip(sourceZip, targetPath, courseFiles, outlineFiles);

				try
				{
					File.Delete(sourceZip);
				}
				catch
				{
					// Ignore
				}

				foreach (string outlineFile in outlineFiles)
					courseFiles.MarkPatchInstalled(outlineFile, patchGuid, targetPath);

				courseFiles.CommitTransaction();
			}
			catch (Exception exc)
			{
				// ToString keeps the stack trace. Other methods report only exc.Message.
				ex = exc.ToString();
				courseFiles.RollbackTransaction();
			}
			finally
			{
				if (string.IsNullOrEmpty(ex))
					progress = 100;
				if (callback != null)
					callback(taskId, progress, true, ex);
			}
		}

		public static void Unzip(string sourceZip, string targetPath)
		{
			Unzip(sourceZip, targetPath, null, null);
		}

		static void Unzip(string sourceZip, string targetPath, CourseFiles courseFiles, IEnumerable<string> outlineFiles)
		{
			using (ZipInputStream s = new ZipInputStream(File.OpenRead(sourceZip)))
			{
				ZipEntry theEntry;
				while ((theEntry = s.GetNextEntry()) != null)
				{
					string directoryName = Path.Combine(targetPath, Path.GetDirectoryName(theEntry.Name));
					// Both the folder and the full file path are checked against the target, so an
					// entry name containing ".." or a rooted path throws before anything is
					// written outside targetPath.
					if (!IsWithinFolder(targetPath, directoryName))
						throw new InvalidDataException("Zip entry '" + theEntry.Name + "' is outside of the target folder.");

					if (directoryName.Length > 0)
						Directory.CreateDirectory(directoryName);

					if (theEntry.IsDirectory)
						continue;

					string fileName = Path.Combine(directoryName, Path.GetFileName(theEntry.Name));
					if (!IsWithinFolder(targetPath, fileName))
						throw new InvalidDataException("Zip entry '" + theEntry.Name + "' is outside of the target folder.");
					// Skips the entry when the local file is at least as new as the zip entry, so
					// a patch never rolls a file back. A skipped entry is also not marked for
					// cleanup.
					if (!File.Exists(fileName) || theEntry.DateTime > new FileInfo(fileName).LastWriteTime) // Don't replace if local file is newer than one in zip
					{
						if (fileName != string.Empty)
						{
							if (File.Exists(fileName)) // Files may exist that need to be replaced (read only)
							{
								File.SetAttributes(fileName, FileAttributes.Normal);
								File.Delete(fileName);
							}
							
							using (FileStream streamWriter = File.Create(fileName))
							{
								byte[] data = new byte[2048];
								while (true)
								{
									// The zip stream returns 0 at the end of the current entry,
									// not at the end of the archive, so this loop copies exactly
									// one entry.
									int size = s.Read(data, 0, data.Length);
									if (size > 0)
										streamWriter.Write(data, 0, size);
									else
										break;
								}
							}

							try
							{
								FileMetadata.SetLastWriteTime(fileName, theEntry.DateTime);
							}
							catch
							{
								// Ease up on the last write time. Don't freak out if the course disk is write protected or something.
							}

							// Remember where we install
							if (courseFiles != null && outlineFiles != null)
							{
								foreach (string outlineFile in outlineFiles)
									courseFiles.MarkFileForCleanup(outlineFile, targetPath, fileName);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true when path equals basePath or lies under it. Both are resolved against the
		/// current directory first, and null or empty counts as ".".
		/// </summary>
		static bool IsWithinFolder(string basePath, string path)
		{
			// A trailing separator is appended to both sides so "C:\Course" does not count as
			// containing "C:\Course2". Comparison ignores case because Windows paths do.
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}

		public static void UninstallCourse(Guid taskId, string outlineFile, string target, CourseFiles courseFiles, TaskServices.TaskCallback callback)
		{
			int progress = 0;
			string ex = string.Empty;

			courseFiles.BeginTransaction();
			try
			{
				try
				{
					Hashtable parentFolders = new Hashtable();

					List<string> installedFiles = courseFiles.GetInstalledFiles(outlineFile, target);
					int refreshTick = Environment.TickCount;
					int i = 1;
					foreach (string path in installedFiles)
					{
						string parentFolder = Path.GetDirectoryName(path);
						// Records every folder from the file's own folder up to, but not
						// including, target. If the file is not under target, the loop stops once
						// GetDirectoryName returns null at the root, after which Compare no longer
						// matches. A null key would then be written to the Hashtable.
						while (string.Compare(target, parentFolder, true) != 0)
						{
							parentFolders[parentFolder] = true;
							try
							{
								parentFolder = Path.GetDirectoryName(parentFolder);
							}
							catch
							{
								break;
							}
						}

						try
						{
							if (File.Exists(path))
							{
								File.SetAttributes(path, FileAttributes.Normal);
								File.Delete(path);
							}
						}
						catch
						{
							// Ignore file delete errors
						}

						if (Math.Abs(Environment.TickCount - refreshTick) > 5000)
						{
							// The count + 1 denominator keeps this below 100 until the final call
							// sets 100. For example, file 50 of 99 gives 50/100 = 50.
							progress = (int)Math.Truncate(Convert.ToDouble(i) / Convert.ToDouble(installedFiles.Count + 1) * 100);
							if (callback != null)
								callback(taskId, progress, false, ex);

							refreshTick = Environment.TickCount;
						}
						
						i++;
					}

					// Clean up parent folders. OS will ignore deletion of a folder with files in it
					bool foundEmptyFolder = true;
					// Deletes empty folders pass by pass until a pass removes nothing. A child
					// folder removed in one pass can leave its parent empty for the next pass.
					while (parentFolders.Keys.Count > 0 && foundEmptyFolder)
					{
						foundEmptyFolder = false; // To avoid infinite loop
						// Keys are only read here, never removed, so each pass checks every folder
						// again, including ones already deleted.
						foreach (string parent in parentFolders.Keys)
						{
							if (Directory.Exists(parent))
							{
								if (Directory.GetFileSystemEntries(parent).Length == 0)
								{
									try
									{
										Directory.Delete(parent);
										foundEmptyFolder = true;
									}
									catch
									{
										// Ignore file delete errors - Students will try to delete files in use
									}
								}
							}
						}
					}

					courseFiles.ClearFiles(outlineFile, target);
					courseFiles.ClearPatches(outlineFile);
					courseFiles.CommitTransaction();
				}
				catch (Exception exc)
				{
					ex = exc.Message;
					throw;
				}
				finally
				{
					// The finally block runs before the outer catch, so the callback always
					// reports completion, even when the rollback happens afterwards.
					if (string.IsNullOrEmpty(ex))
						progress = 100;
					if (callback != null)
						callback(taskId, progress, true, ex);
				}
			}
			catch
			{
				courseFiles.RollbackTransaction();
			}
		}

		/// <summary>
		/// Adds every file under path to files, depth first, and adds each file's length to
		/// foundSize. Any folder named "Elements" is skipped at every level.
		/// </summary>
		static void GetFilesRecursive(string path, ICollection<FileInfo> files, ref long foundSize)
		{
			// Ignore elements folder since it is deleted each time
			if (string.Compare(Path.GetFileName(path), "Elements", true) == 0)
				return;

			string[] filenames = Directory.GetFiles(path);
			foreach (string filename in filenames)
			{
				FileInfo info = new FileInfo(filename);
				foundSize += info.Length;
				files.Add(info);
			}

			string[] directories = Directory.GetDirectories(path);
			foreach (string directory in directories)
				GetFilesRecursive(directory, files, ref foundSize);
		}

		#region FTP Course Code
		public static void FTPDisk(Guid taskId, string outlineFile, string source, string[] ftpServers, string ftpUsername, string ftpPassword, string ftpDirectory, bool firstDisk, bool lastDisk, TaskServices.TaskCallback callback)
		{
			if (callback != null)
				callback(taskId, 0, false, "Connecting to FTP server..."); // Let user know FTP connection happening

			IntPtr lockPtr = DriveControl.LockDrive(Path.GetPathRoot(source).TrimEnd('\\'));
			try
			{
				string root = source;
				
				// FTP files that have changed
				FTPCourseFiles(taskId, root, outlineFile, firstDisk, lastDisk, ftpServers, ftpUsername, ftpPassword, ftpDirectory, true, callback);
			}
			catch (Exception exc)
			{
				if (callback != null)
					callback(taskId, 100, true, exc.Message);
			}
			finally
			{
				DriveControl.UnlockDrive(lockPtr);
			}
		}
		
		/// <summary>
		/// Builds the upload list from the index folders, the Sims and Tests zips and the Course
		/// folder, then uploads it to all servers. The zips are created fresh on the first disk,
		/// added to on each later disk, and uploaded and removed only on the last disk.
		/// </summary>
		public static void FTPCourseFiles(Guid taskId, string root, string outlineFile, bool firstDisk, bool lastDisk, string[] ftpServers, string ftpUsername, string ftpPassword, string ftpDirectory, bool forceSimsZip, TaskServices.TaskCallback callback)
		{
			if (!root.EndsWith("\\"))
				root += "\\";

			List<FtpSourceTargetItem> fileList = new List<FtpSourceTargetItem>();
			PopulateFileList(fileList, root, root + Paths.IndexFolder);
			PopulateFileList(fileList, root, root + Paths.IndexSecondaryFolder);

			// The outline name appears twice in the temp file name. The zip name without its
			// extension later becomes the metadata part name inside it.
			string zipToGenerateSims = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(outlineFile) + ".Sims." + Path.GetFileNameWithoutExtension(outlineFile) + ".zip");
			string zipToGenerateTests = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(outlineFile) + ".Tests." + Path.GetFileNameWithoutExtension(outlineFile) + ".zip");
			if (firstDisk)
			{
				// Remove existing zip files if necessary
				if (File.Exists(zipToGenerateTests))
					File.Delete(zipToGenerateTests);
				if (File.Exists(zipToGenerateSims))
					File.Delete(zipToGenerateSims);
			}

			if (Directory.Exists(root + Paths.Sim1Folder) || forceSimsZip)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(zipToGenerateSims));
				BuildZip(root, new[] { Paths.Sim1Folder }, zipToGenerateSims);
				if (lastDisk)
					fileList.Add(new FtpSourceTargetItem(zipToGenerateSims, Path.ChangeExtension(outlineFile, "zip"), Paths.Sim1Folder));
			}

			if (Directory.Exists(root + Paths.Test1Folder))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(zipToGenerateTests));
				List<string> foldersToZip = new List<string>();
				foldersToZip.Add(Paths.Test1Folder);
				if (Directory.Exists(root + Paths.Test2Folder))
					foldersToZip.Add(Paths.Test2Folder);

				BuildZip(root, foldersToZip.ToArray(), zipToGenerateTests);
				if (lastDisk)
					fileList.Add(new FtpSourceTargetItem(zipToGenerateTests, Path.ChangeExtension(outlineFile, "zip"), Paths.Test1Folder));
			}

			// Update certified course if includes "Course" folder
			PopulateFileList(fileList, root, root + Paths.CourseFolder);

			FTPUploadMultipleFiles(ftpServers, ftpUsername, ftpPassword, ftpDirectory, outlineFile, fileList.ToArray(), taskId, callback);

			try
			{
				if (lastDisk)
				{
					if (File.Exists(zipToGenerateSims))
						File.Delete(zipToGenerateSims);
					if (File.Exists(zipToGenerateTests))
						File.Delete(zipToGenerateTests);

					// Deletes the folder two levels above the temp zip. Any failure here, such as
					// the folder not being empty, is ignored.
					Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(zipToGenerateSims)));
				}
			}
			catch
			{
				// Ignore deletion errors
			}

			if (callback != null)
				callback(taskId, 100, true, "");
		}

		static void PopulateFileList(ICollection<FtpSourceTargetItem> filesList, string path, string currentPath)
		{
			if (!Directory.Exists(currentPath))
				return;

			string[] filenames = Directory.GetFiles(currentPath);
			foreach (string filename in filenames)
			{
				filesList.Add(new FtpSourceTargetItem(filename, // Full local path to file
				                                      Path.GetFileName(filename), // Filename only
				                                      Path.GetDirectoryName(filename.Remove(0, path.Length)))); // Path - We trim off root and file ends up in folder
			}

			// Recursion!
			string[] paths = Directory.GetDirectories(currentPath);
			foreach (string newPath in paths)
				PopulateFileList(filesList, path, newPath);
		}

		public static void BuildZip(string root, string[] foldersToZip, string zipFile)
		{
			DateTime lastWriteTimeUtc = DateTime.MinValue;

			StringBuilder metadata = new StringBuilder();

			// OpenOrCreate lets later disks add to the zip built on earlier disks.
			using (ZipPackage zipPackage = (ZipPackage)Package.Open(zipFile, FileMode.OpenOrCreate))
			{
				// Remove the Orbis.Metadata first since we'll append it below
				Uri directoryMetadataUri = new Uri(foldersToZip[0] + "\\" + Path.GetFileNameWithoutExtension(zipFile) + FileMetadata.MetadataExtension, UriKind.Relative);
				try
				{
					Uri metadataUri = PackUriHelper.CreatePartUri(directoryMetadataUri);
					PackagePart metaDataPart = zipPackage.GetPart(metadataUri);
					using (Stream stream = metaDataPart.GetStream(FileMode.Open))
					{
						using (StreamReader reader = new StreamReader(stream))
							metadata.AppendLine(reader.ReadToEnd().Trim());
					}

					zipPackage.DeletePart(metadataUri);
				}
				catch
				{
					// Ignore - Metadata file may not exist
				}
				
				foreach (string folderToZip in foldersToZip)
					ZipFiles(root, zipPackage, root + folderToZip, metadata, ref lastWriteTimeUtc);
				
				try
				{
					Uri metadataUri = PackUriHelper.CreatePartUri(directoryMetadataUri);
					PackagePart metaDataPart = zipPackage.CreatePart(metadataUri, "", CompressionOption.Maximum);
					using (MemoryStream stream = new MemoryStream())
					{
						// Write the metadata
						using (StreamWriter textstream = new StreamWriter(stream))
						{
							textstream.Write(metadata.ToString());
							textstream.Flush();
							stream.Position = 0;

							StreamCopy(stream, metaDataPart.GetStream());
						}
					}
				}
				catch
				{
					// Ignore
				}
			}
			
			// Fix the last write time now
			FileMetadata.SetLastWriteTime(zipFile, lastWriteTimeUtc);
		}

		/// <summary>
		/// Adds each file under path to the package once. A metadata line is still added for every
		/// file, even when the part already existed or the add failed.
		/// </summary>
		static void ZipFiles(string root, Package zipPackage, string path, StringBuilder metadata, ref DateTime lastWriteTimeUtc)
		{
			if (!Directory.Exists(path))
				return;

			string[] filenames = Directory.GetFiles(path);
			foreach (string filename in filenames)
			{
				// Zip up files
				string trimmedFileToArchive = filename.Remove(0, root.Length);

				try
				{
					Uri fileToArchiveUri = PackUriHelper.CreatePartUri(new Uri(trimmedFileToArchive, UriKind.Relative));

					// Note if part already exists, duplicate will not be added
					// We created a 100633-003 and compile would fail because 2 parts could not be added to the zip
					PackagePart part;
					try
					{
						part = zipPackage.GetPart(fileToArchiveUri);
					}
					catch
					{
						part = null;
					}
					
					if (part == null)
					{
						PackagePart packagePartArchiveFile = zipPackage.CreatePart(fileToArchiveUri, "", CompressionOption.Maximum);

						// Track last modified date.  Cannot just use "now" because it doesn't take into account the amount of time it takes to zip which can be significant on 4 CDs
						// Must use the final lastwritetime which is determined by when the zip completes all of the content
						DateTime lastWrite = FileMetadata.GetLastWriteTime(filename);
						if (lastWrite > lastWriteTimeUtc)
							lastWriteTimeUtc = lastWrite;

						using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
							StreamCopy(file, packagePartArchiveFile.GetStream());
					}
				}
				catch
				{
					// Ignore
				}

				// Read the meta data
				metadata.AppendLine(trimmedFileToArchive.Substring(trimmedFileToArchive.IndexOf('\\') + 1) + "," + FileMetadata.CreateFromFile(filename));
			}

			string[] paths = Directory.GetDirectories(path);
			foreach (string newPath in paths)
				ZipFiles(root, zipPackage, newPath, metadata, ref lastWriteTimeUtc);
		}
		
		static void StreamCopy(Stream source, Stream target)
		{
			byte[] Buffer = new byte[4096];
			int count;
			while ((count = source.Read(Buffer, 0, 4096)) > 0)
				target.Write(Buffer, 0, count);
		}
		#endregion

		#region FTP Upload code (client, lib, cds)
		static void FTPDisconnect()
		{
			// Disconnect any lingering connections
			foreach (FTP connection in FTPConnections.Values)
			{
				try
				{
					connection.Disconnect();
				}
				catch
				{
					// Ignore
				}
			}

			FTPConnections.Clear();
		}

		#region FTP Simple Uploads
		/// <summary>
		/// Upload a file using FTP.
		/// </summary>
		public static void UploadFile(IEnumerable<string> ftpServers, string ftpUsername, string ftpPassword, string ftpDirectory, string outlineFile, string sourceFile, string targetFile)
		{
			FTPUploadMultipleFiles(ftpServers,
			                       ftpUsername,
			                       ftpPassword,
			                       ftpDirectory,
			                       outlineFile,
			                       new[] { new FtpSourceTargetItem(sourceFile,
			                       		Path.GetFileName(targetFile),
			                       		Path.GetDirectoryName(targetFile)) },
			                       Guid.Empty,
			                       null);
		}
		#endregion
		
		/// <summary>
		/// Uploads each file to every server at the same time and waits for all of them before
		/// starting the next file. The first failure reports the error and stops the rest of the
		/// list.
		/// </summary>
		static void FTPUploadMultipleFiles(IEnumerable<string> ftpServers, string ftpUsername, string ftpPassword, string ftpDirectory, string outlineFile, ICollection<FtpSourceTargetItem> filesList, Guid taskId, TaskServices.TaskCallback callback)
		{
			// Calculate total bytes to upload
			long totalFilesSize = 0;
			foreach (FtpSourceTargetItem sourceTargetItem in filesList)
				totalFilesSize += sourceTargetItem.FileSize;

			long uploadedFilesSize = 0;
			int filesCompleted = 0;
			// Clears cached connections first so this batch starts fresh. The finally block clears
			// them again when the batch ends.
			FTPDisconnect();
			try
			{
				foreach (FtpSourceTargetItem sourceTargetItem in filesList)
				{
					try
					{
						if (callback != null)
							callback(taskId, (int)Math.Truncate(Convert.ToDouble(uploadedFilesSize) / Convert.ToDouble(totalFilesSize) * 100), false, "Uploading " + Path.GetFileName(sourceTargetItem.SourceFilePath) + "...");
						
						List<IAsyncResult> uploads = new List<IAsyncResult>();
						foreach (string server in ftpServers)
						{
							UploadFileDelegate uploadDelegate = FTPUploadSingleFile;
							// The delegate is passed as the state object so EndInvoke can be
							// called on it later. Without EndInvoke, exceptions from an upload
							// would never be seen here.
							uploads.Add(uploadDelegate.BeginInvoke(server, ftpUsername, ftpPassword, ftpDirectory, outlineFile, sourceTargetItem.SourceFilePath, sourceTargetItem.Folder, sourceTargetItem.TargetFile, null, uploadDelegate));
						}
						
						// Wait for uploads to complete
						foreach (IAsyncResult upload in uploads)
						{
							upload.AsyncWaitHandle.WaitOne(-1, false); // 100% CPU utilization if you don't do this!
							UploadFileDelegate del = (UploadFileDelegate)upload.AsyncState;

							// Collect return values from the delegate call
							del.EndInvoke(upload);
						}

						uploadedFilesSize += sourceTargetItem.FileSize;
						filesCompleted++;
						
						if (callback != null)
							callback(taskId, (int)Math.Truncate(Convert.ToDouble(uploadedFilesSize) / Convert.ToDouble(totalFilesSize) * 100), false, "");
					}
					catch (Exception exc)
					{
						if (callback != null)
							callback(taskId, (int)Math.Truncate((Convert.ToDouble(filesCompleted) / Convert.ToDouble(filesList.Count)) * 100.0), false, exc.Message);

						throw;
					}
				}
			}
			finally
			{
				// Close the connections
				FTPDisconnect();
			}
		}
		
		/// <summary>
		/// Uploads one file and then its metadata file into the outline's folder on the server. The
		/// upload is skipped unless the metadata comparison prefers the local copy. On any error
		/// the connection is dropped and the whole step is retried, up to 3 attempts in total.
		/// </summary>
		static void FTPUploadSingleFile(string server, string account, string password, string ftpDirectory, string outlineFile, string sourceFilePath, string targetPath, string targetFile)
		{
			FileMetadata fileInformation = FileMetadata.CreateFromFile(sourceFilePath);

			const int timesToTry = 3; // This needs to be 3!
			for (int i = 0; i < timesToTry; i++)
			{
				try
				{
					// Get connection
					FTP client = (FTP)FTPConnections[server];
					if (client == null)
					{
						client = new FTP(server, account, password);
						client.timeout = 120000; // 2 minutes
						client.Connect();
						FTPConnections[server] = client;
					}
					
					// Upload, then copy. An individual file can overwrite an existing file without any issue.
					try
					{
						// Navigate to course folders
						if (ftpDirectory.Length > 0)
						{
							foreach (string directory in ftpDirectory.Split('\\'))
								client.ChangeDir(directory);
						}

						string workingDirectory = client.GetWorkingDirectory().Replace("/", "\\").Trim('\\').ToLower();
						string currentOutlineDirectory = Path.Combine(Path.ChangeExtension(outlineFile, null), targetPath).ToLower();
						// The outline path is rebuilt from the root only when the working
						// directory differs. It is compared in lower case, with separators
						// normalised and the outer separators trimmed.
						if (workingDirectory != Path.Combine(ftpDirectory.Trim('\\'), currentOutlineDirectory).ToLower())
						{
							client.ChangeDir("/");
							if (ftpDirectory.Length > 0)
							{
								foreach (string directory in ftpDirectory.Split('\\'))
									client.ChangeDir(directory);
							}
							foreach (string directory in currentOutlineDirectory.Split('\\'))
							{
								try
								{
									client.MakeDir(directory);
								}
								catch
								{
									// Ignore errors, these may be thrown if the directory exists already
								}

								client.ChangeDir(directory);
							}
						}

						// At this point we're in the current directory of the outline we care about
						string fileMetadataName = FileMetadata.GetMetadataFilename(targetFile);

						// Download the metadata file on the server if it exists
						FileMetadata serverFileInformation;
						try
						{
							using (MemoryStream stream = new MemoryStream())
							{
								client.OpenDownload(fileMetadataName, stream, false);
								while (client.DoDownload() > 0) { }

								// Reset the stream for reading
								stream.Position = 0;
								using (StreamReader reader = new StreamReader(stream))
									serverFileInformation = FileMetadata.CreateFromMetadataStr(reader.ReadToEnd());
							}
						}
						catch
						{
							// Doesn't exist on the server
							serverFileInformation = null;
						}
						
						// Check for a file that exists on the server and is newer.
						// If that's the case we don't want to overwrite
						FileMetadataComparison compareResult = FileMetadata.CompareMetadata(fileInformation, serverFileInformation);
						// An unreadable or missing server metadata file is passed as null to the
						// comparison, which decides from that alone.
						if (compareResult != FileMetadataComparison.PreferLocal)
							return; // Don't upload the file
						
						// The uploaded file name is lower-cased. The metadata file name is not.
						client.OpenUpload(sourceFilePath, targetFile.ToLower()); // MUST BE LOWERCASE for certified courses
						while (client.DoUpload() > 0)
						{ }
						
						// We've now written the updated file
						// Copy metadata information which includes this file's last write time and size
						using (MemoryStream stream = new MemoryStream())
						{
							using (StreamWriter logStream = new StreamWriter(stream))
							{
								logStream.Write(fileInformation);
								logStream.Flush();
								stream.Position = 0;
								client.OpenUpload(stream, fileMetadataName, false);
								while (client.DoUpload() > 0)
								{ }
							}
						}
					}
					catch
					{
						// Drops the cached connection so the retry connects again instead of
						// reusing a connection in an unknown state.
						FTPConnections.Remove(server);
						client.Disconnect();
						throw;
					}
				}
				catch
				{
					if (i == timesToTry - 1)
						throw; // Last time tried, throw exception
					continue;
				}

				break; // If we don't catch anything we want to exit the loop
			}
		}

		/// <summary>
		/// Deletes the outline's folder from each server in turn, and each server takes an equal
		/// share of the progress. The first error stops the remaining servers and is reported with
		/// progress 0.
		/// </summary>
		public static void FTPDelete(Guid taskId, string outlineFile, string[] ftpServers, string ftpUsername, string ftpPassword, string ftpDirectory, TaskServices.TaskCallback callback)
		{
			try
			{
				for (int i = 0; i < ftpServers.Length; i++)
				{
					string server = ftpServers[i];
					
					// Connect
					FTP client = new FTP(server, ftpUsername, ftpPassword);
					client.Connect();
					try
					{
						// Navigate to course folders
						foreach (string directory in ftpDirectory.Split('\\'))
							client.ChangeDir(directory);

						// Remove files on each FTP server
						double serverPercentage = 1.0 / Convert.ToDouble(ftpServers.Length);
						FtpDeleteFolder(taskId, client, Path.ChangeExtension(outlineFile, null).ToLower(), i * serverPercentage, serverPercentage, callback);
					}
					finally
					{
						// Disconnect
						client.Disconnect();
					}
					
					if (callback != null)
						callback(taskId, (int)Math.Truncate((Convert.ToDouble(i + 1) / Convert.ToDouble(ftpServers.Length)) * 100), i == ftpServers.Length - 1, null);
				}
			}
			catch (Exception exc)
			{
				if (callback != null)
					callback(taskId, 0, true, exc.Message);
			}
		}

		static void FtpRemoveVersioningPath(IList paths)
		{
			for (int i = 0; i < paths.Count; i++)
				paths[i] = ExtractFolderRegex.Match((string)paths[i]).Groups[2].Value;
		}
		
		/// <summary>
		/// Recursively deletes folder and everything under it, then removes folder itself from its
		/// parent. Progress covers the range folderClickStart to folderClickStart +
		/// folderClickTotal, given as a fraction between 0 and 1.
		/// </summary>
		static void FtpDeleteFolder(Guid taskId, FTP client, string folder, double folderClickStart, double folderClickTotal, TaskServices.TaskCallback callback)
		{
			client.ChangeDir(folder);
			ArrayList directories = client.ListDirectories();
			FtpRemoveVersioningPath(directories);

			ArrayList files = client.ListFiles();
			FtpRemoveVersioningPath(files);

			int totalFilesAndFolders = directories.Count + files.Count;
			// An empty folder gives 1/0 = infinity here. No loop uses stepSize in that case, so it
			// does no harm.
			double stepSize = 1.0 / Convert.ToDouble(totalFilesAndFolders) * folderClickTotal;

			for (int i = 0; i < directories.Count; i++)
			{
				string directory = (string)directories[i];
				FtpDeleteFolder(taskId, client, directory, folderClickStart + (i * stepSize), stepSize, callback);
			}

			for (int i = 0; i < files.Count; i++)
			{
				string filename = (string)files[i];
				client.RemoveFile(filename);

				if (callback != null)
					callback(taskId, (int)Math.Truncate(((folderClickStart + ((directories.Count + i) * stepSize)) * 100)), false, null);
			}

			// Our work is done, residing folder will be removed
			client.ChangeDir("..");
			client.RemoveDir(folder);

			// Main course folder is clicked. Everything from 0 to passed folderClick has been removed
			if (callback != null)
				callback(taskId, (int)Math.Truncate(((folderClickStart + folderClickTotal) * 100)), false, null);
		}
		
		struct FtpSourceTargetItem
		{
			public readonly string SourceFilePath;
			public readonly string TargetFile;
			public readonly string Folder;
			public readonly long FileSize;

			public FtpSourceTargetItem(string sourceFilePath, string targetFile, string targetPath)
			{
				SourceFilePath = sourceFilePath;
				TargetFile = targetFile;
				Folder = targetPath;
				// The file size is read when the item is created, so a missing source file throws
				// while the list is being built, before any upload starts.
				using (FileStream fileStream = File.OpenRead(sourceFilePath))
					FileSize = fileStream.Length;
			}
		}

		delegate void UploadFileDelegate(string server, string account, string password, string ftpDirectory, string outlineFile, string sourceFilePath, string targetPath, string targetFile);
		#endregion
	}
}
