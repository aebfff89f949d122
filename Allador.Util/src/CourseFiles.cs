/*
 * Keeps a SQLite database of files installed for each outline and install root, and of patches
 * applied to each outline, so that those files can later be removed. The constructor creates the
 * data folder and both tables. It also upgrades an older patch table that lacks installRoot by
 * copying its rows into a new table. Callers record files with MarkFileForCleanup and read them
 * back by outline and root. Cleanup deletes every tracked file and then removes directories it has
 * emptied, up to each file's root. Patches are looked up by guid, and also by install root only in
 * the mode set by the parameterless constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Reflection;

namespace Allador.Util
{
    /// <summary>
    /// Helper class to manage a database that keeps track of the files that have been put into the 
    /// installation folder (of the outline) so that when we add patches, we can know which files to 
    /// clean up should we get a new master outline file
    /// </summary>
    public class CourseFiles : IDisposable
    {
        // SQLite helper object
        internal SQLiteHelper coursedb;
        /// <summary>
        /// Set to true only by the parameterless constructor. When true, patch records are stored
        /// and matched by install root, except for customInstallFolder.
        /// </summary>
        internal readonly bool useOutlineInstallFolderPath = false;
        /// <summary>
        /// The directory two levels above the executing assembly's file. For example, an assembly
        /// at C:\App\bin\Allador.Util.dll gives C:\App.
        /// </summary>
        internal static readonly string customInstallFolder = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        
       /// <summary>
        /// Constructor
        /// </summary>
        public CourseFiles()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CourseFiles"))
        {
            // Runs after the chained constructor has finished, so the flag is still false while
            // the tables are created or upgraded.
            useOutlineInstallFolderPath = true;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public CourseFiles(string dataPath)
        {
            // Locking on the type object means only one instance in the process creates or
            // upgrades tables at a time.
            lock (typeof(CourseFiles))
            {
                // Does nothing if the folder already exists. It must exist before SQLite can
                // create the file inside it.
                Directory.CreateDirectory(dataPath);
                string dataPathFile = Path.Combine(dataPath, "TrackedFiles.db");

                // create the database
                coursedb = new SQLiteHelper(dataPathFile);

                // create the tables if not available
                if (!coursedb.TableExists("TrackedInstalledFiles"))
                {
                    // The table has no key or unique constraint, so marking the same file twice
                    // stores two identical rows.
                    coursedb.ExecuteNonQuery("CREATE TABLE TrackedInstalledFiles (" +
                        "outlineFile VARCHAR," +
                        "pathRoot VARCHAR," +
                        "filePath VARCHAR" +
                        ")");
                }
                // The else branch handles a patch table that was created before installRoot
                // existed.
                if (!coursedb.TableExists("TrackedInstalledPatches"))
                {
                    coursedb.ExecuteNonQuery("CREATE TABLE TrackedInstalledPatches (" +
                        "outlineFile VARCHAR," +
                        "patchGuid VARCHAR," +
                        "installRoot VARCHAR" +
                        ")");
                }
                else
                {
                    // check to see if installRoot has been added during the upgrade of the tables
                    string tableDetail = (string)coursedb.ExecuteScalar("SELECT sql FROM sqlite_master WHERE name='TrackedInstalledPatches'");
                    // A plain substring test on the stored CREATE statement decides whether the
                    // upgrade has already happened.
                    if(!tableDetail.Contains("installRoot"))
                    {
                        // The old table is renamed first so the new one can take the original
                        // name. The _OLD table is left in place afterwards.
                        coursedb.ExecuteNonQuery("ALTER TABLE TrackedInstalledPatches RENAME TO TrackedInstalledPatches_OLD;");
                        coursedb.ExecuteNonQuery("CREATE TABLE TrackedInstalledPatches (outlineFile VARCHAR, patchGuid VARCHAR, installRoot VARCHAR);");
                        // Copied rows get an empty installRoot, so a lookup that filters on a
                        // non-empty root will not match them.
                        coursedb.ExecuteNonQuery("INSERT INTO TrackedInstalledPatches(outlineFile, patchGuid, installRoot) SELECT outlineFile, patchGuid, '' FROM TrackedInstalledPatches_OLD;");
                    }
                }
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CourseFiles()
        {
            Dispose();
        }
        /// <summary>
        /// The three transaction methods forward to the helper, so callers can group many mark or
        /// clear calls into one commit.
        /// </summary>
        public void BeginTransaction()
        {
            coursedb.BeginTransaction();
        }
        public void RollbackTransaction()
        {
            coursedb.RollbackTransaction();
        }
        public void CommitTransaction()
        {
            coursedb.CommitTransaction();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            if (coursedb != null)
            {
                coursedb.Dispose();
                coursedb = null;
            }
            // Prevents the finalizer from running Dispose a second time after an explicit call.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adds an installed file entry to the database
        /// </summary>
        public void MarkFileForCleanup(string outlineFile, string pathRoot, string filePath)
        {
            // Each value becomes a quoted SQL literal, with every single quote doubled so the
            // statement stays well formed.
            coursedb.ExecuteNonQuery(string.Format("INSERT INTO TrackedInstalledFiles (outlineFile,pathRoot,filePath) VALUES ('{0}','{1}','{2}');", outlineFile.Replace("'", "''"), pathRoot.Replace("'", "''"), filePath.Replace("'", "''")));
        }

        public void UnMarkFileForCleanup(string outlineFile, string pathRoot, string filePath)
        {
            // Deletes every row that matches all three values, so duplicate marks are removed
            // together.
            coursedb.ExecuteNonQuery(string.Format("DELETE FROM TrackedInstalledFiles WHERE outlineFile='{0}' AND pathRoot='{1}' AND filePath='{2}';", outlineFile.Replace("'", "''"), pathRoot.Replace("'", "''"), filePath.Replace("'", "''")));
        }

        /// <summary>
        /// Deletes files that are in the database that were added to the release
        /// </summary>
        public void Cleanup()
        {
            // Used as a set of directories that may become empty once their files are gone.
            Hashtable pathsToConsider = new Hashtable();

            // delete all files referenced in the database
            using (IDataReader reader = coursedb.ExecuteReader("SELECT pathRoot, filePath FROM TrackedInstalledFiles"))
            {
                while (reader.Read())
                {
                    // get the filepath
                    string pathRoot = reader.GetString(0);
                    string file = reader.GetString(1);

                    // gather the paths so we can consider deleting those later
                    string path = Path.GetDirectoryName(file);
                    // Walks upward from the file's directory, stopping at pathRoot (compared
                    // case-insensitively) or at the drive root, where GetDirectoryName returns
                    // null. With root C:\Course and file C:\Course\a\b\x.txt, it records
                    // C:\Course\a\b and C:\Course\a. The comparison is textual, so a root written
                    // with a trailing separator never matches, and the walk then continues to the
                    // drive root.
                    while (path != null && string.Compare(pathRoot, path, true) != 0)
                    {
                        pathsToConsider[path] = true;  // mark that we should consider deleting this path later
                        // we are done when we get to the path directory
                        try
                        {
                            path = Path.GetDirectoryName(path);
                        }
                        catch
                        {
                            break;
                        }

                    }

                    // A file that cannot be deleted is skipped so the rest are still processed.
                    // Cleanup never removes rows; ClearFiles does that.
                    try
                    {
                        if (File.Exists(file))
                        {
                            // Clears attributes such as read-only, which would otherwise make
                            // File.Delete fail.
                            File.SetAttributes(file, FileAttributes.Normal);
                            File.Delete(file);
                        }
                    }
                    catch
                    {
                        // unable to delete this file
                    }
                }

                // now we cleanup empty folders
                bool cleanedup = true;
                // Passes repeat because deleting a child directory can leave its parent empty. The
                // loop ends after a pass that deletes nothing. The set never shrinks, so each pass
                // checks every path again.
                while (pathsToConsider.Keys.Count > 0 && cleanedup)
                {
                    // assume we cleaned up empty folders
                    cleanedup = false;

                    // run through paths to consider
                    foreach (string path in pathsToConsider.Keys)
                    {
                        // Only directories that are already empty are deleted, and the
                        // non-recursive Delete cannot remove anything else.
                        if (Directory.Exists(path) && Directory.GetFileSystemEntries(path).Length == 0)
                        {
                            // the path has no files so try to delete it
                            try
                            {
                                Directory.Delete(path);
                                cleanedup = true;
                            }
                            catch
                            {
                                // unable to remove this path
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<string> GetInstalledOutlines()
        {
            List<string> outlines = new List<string>();
            // Locks on this instance, whereas IsPatchInstalled locks on the helper object.
            lock (this)
            {
                using (IDataReader reader = coursedb.ExecuteReader("SELECT DISTINCT outlineFile FROM TrackedInstalledFiles"))
                {
                    while (reader.Read())
                        outlines.Add(reader.GetString(0));
                }
            }
            return outlines;
        }

        // only returns the outlines in the given path
        public IEnumerable<string> GetInstalledOutlinesAtPath(string path) 
        {
            List<string> outlines = new List<string>();
            lock (this)
            {
                // SQLite compares with = using binary collation by default, so the match on
                // pathRoot is case-sensitive and exact.
                string sqlSelectStatement = string.Format("SELECT DISTINCT outlineFile FROM TrackedInstalledFiles WHERE pathRoot = '{0}'", path.Replace("'", "''"));
                using (IDataReader reader = coursedb.ExecuteReader(sqlSelectStatement))
                {
                    while (reader.Read())
                        outlines.Add(reader.GetString(0));
                }
            }
            return outlines;
        }

        public List<string> GetInstalledFiles(string outlineFile, string pathRoot)
        {
            try
            {
                List<string> outlines = new List<string>();
                string sqlGetInstalledFilesForMasterOutline = string.Format("SELECT filePath FROM TrackedInstalledFiles WHERE outlineFile = '{0}' AND pathRoot = '{1}'", outlineFile.Replace("'", "''"), pathRoot.Replace("'", "''")); 

                using (IDataReader reader = coursedb.ExecuteReader(sqlGetInstalledFilesForMasterOutline))
                {
                    while (reader.Read())
                        outlines.Add(reader.GetString(0));
                }

                return outlines;
            }
            catch(Exception ex)
            {
                // The exception is logged and then rethrown with its original stack trace.
                GlobalCommon.Logger.Log(ex.ToString());
                throw;
            }

        }

        /// <summary>
        /// Clears all knowledge of installed files for a given outline from this database.
        /// </summary>
        public void ClearFiles(string outlineFile, string pathRoot)
        {
            // Removes only the tracking rows. Files on disk and patch records are not touched.
            coursedb.ExecuteNonQuery(string.Format("DELETE FROM TrackedInstalledFiles WHERE outlineFile='{0}' AND pathRoot='{1}'", outlineFile.Replace("'", "''"), pathRoot.Replace("'", "''")));
        }


        public void MarkPatchInstalled(string outlineFile, Guid patchGuid, string installRoot)
        {
            // In root-aware mode with a root other than customInstallFolder, the root is stored.
            // Otherwise the row's installRoot is left NULL.
            if (IsNotCustomInstallFolder(installRoot))
                coursedb.ExecuteNonQuery(string.Format("INSERT INTO TrackedInstalledPatches(outlineFile, patchGuid, installRoot) VALUES ('{0}','{1}','{2}')", outlineFile.Replace("'", "''"), patchGuid, installRoot.Replace("'","''")));
            else
                coursedb.ExecuteNonQuery(string.Format("INSERT INTO TrackedInstalledPatches(outlineFile, patchGuid) VALUES ('{0}','{1}')", outlineFile.Replace("'", "''"), patchGuid));
        }

        public bool IsPatchInstalled(Guid patchGuid, string installRoot)
        {
            lock (coursedb)
            {
                string sqlStatement;
                // The query must use the same rule as MarkPatchInstalled. Without a root filter, a
                // row with the guid matches whatever root it was stored with.
                if (IsNotCustomInstallFolder(installRoot))
                    sqlStatement = string.Format("SELECT 1 FROM TrackedInstalledPatches WHERE patchGuid='{0}' AND installRoot='{1}'", patchGuid, installRoot.Replace("'", "''"));
                else
                    sqlStatement = string.Format("SELECT 1 FROM TrackedInstalledPatches WHERE patchGuid='{0}'", patchGuid);
                using (IDataReader reader = coursedb.ExecuteReader(sqlStatement))
                {
                    // A single matching row is enough, and the reader is disposed on the early
                    // return.
                    if (reader.Read()) return true;
                }
            }
            return false;
        }

        private bool IsNotCustomInstallFolder(string installRoot)
        {
            // Always false for instances built with a data path. For example, in root-aware mode,
            // a root of C:\Course gives true, while C:\APP gives false when customInstallFolder is
            // C:\App.
            return useOutlineInstallFolderPath && String.Compare(installRoot, customInstallFolder, true) != 0;
        }

        public void ClearPatches(string outlineFile)
        {
            // Removes the outline's patch records for every install root at once.
            coursedb.ExecuteNonQuery(string.Format("DELETE FROM TrackedInstalledPatches WHERE outlineFile='{0}'", outlineFile.Replace("'", "''")));
        }
    }
}
