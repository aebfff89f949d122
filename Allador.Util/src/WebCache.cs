/*
 * Tracks files stored under a cache folder in a SQLite index, Files.db3, keyed by path relative to
 * that folder, and keeps a running byte total. AddFileToCache records or refreshes a file and its
 * group. When the total passes the configured limit, Cleanup runs in the background: it deletes
 * the oldest entries and every file sharing a group with any of them, aiming to free the excess or
 * at least 100 MB. BeginUpdate and EndUpdate nest to batch additions in one transaction and hold
 * back cleanup until the outermost EndUpdate. Shared static state is guarded by a lock on the
 * WebCache type.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Reflection;
using GlobalCommon;
using System.Data.SQLite;
using System.Data;

#pragma warning disable 0436

namespace Allador.Util
{
    public class WebCache
    {
        #region Static Members

        /// <summary>
        /// 100 × 1024 × 1024 = 104,857,600 bytes. Cleanup frees at least this much even when the
        /// excess is smaller.
        /// </summary>
        internal const long MIN_RECOVER_BYTES = 100 * 1024 * 1024;
        /// <summary>
        /// Lower-cased by ResetRoot, matching the lower-cased paths AddFileToCache compares against
        /// it.
        /// </summary>
        internal static string rootFolder;
        internal static readonly SQLiteHelper db;
        /// <summary>
        /// Seeded from the table once, then adjusted in memory on each add and delete.
        /// </summary>
        internal static long currentCacheSizeBytes;
        /// <summary>
        /// Nesting depth of BeginUpdate calls. It is updated without taking the type lock.
        /// </summary>
        internal static int startUpdateCount;
        /// <summary>
        /// Non-null while a background cleanup is running, so only one is started at a time.
        /// </summary>
        internal static ThreadStart cleanupThread;

        /// <summary>
        /// Runs once before first use: it sets the default root, creates the folder, tables and
        /// index file there, and seeds the running total. Changing Root later does not move
        /// Files.db3.
        /// </summary>
        static WebCache()
        {
            ResetRoot();

            Directory.CreateDirectory( rootFolder );
            string databaseFilename = Path.Combine( rootFolder, "Files.db3" );

            db = new SQLiteHelper( databaseFilename );
            if ( !db.TableExists( "File" ) )
            {
                db.ExecuteNonQuery(
                    "CREATE TABLE \"File\" ( " +
                    "   \"FilePath\" VARCHAR PRIMARY KEY  NOT NULL , " +
                    "   \"Size\" INTEGER NOT NULL ," +
                    "   \"FileGroup\" VARCHAR," +
                    "   \"CRC\" VARCHAR, " +
                    "   \"LastAccessed\" TIMESTAMP" +
                    ")" +
                    ";"
                );
            }
            if ( !db.TableExists( "FileGroup" ) )
            {
                db.ExecuteNonQuery(
                    "CREATE TABLE \"FileGroup\" ( " +
                    "   \"FileGroup\" VARCHAR PRIMARY KEY  NOT NULL , " +
                    "   \"LastAccessed\" TIMESTAMP" +
                    ")" +
                    ";"
                );
            }
            currentCacheSizeBytes = CalculateCacheSize();
        }

        private static long CalculateCacheSize()
        {
            object result = db.ExecuteScalar( "SELECT SUM(\"Size\") FROM \"File\"" );
            // SUM over no rows yields NULL, which is read as 0.
            return result == DBNull.Value ? 0 : Convert.ToInt64( result );
        }

        #endregion

        public WebCache()
        {
        }

        public static int MaxCacheSizeInGB
        {
            get
            {
                // A missing, empty or non-numeric setting gives 4. A stored value is not clamped
                // when read.
                string cacheSize = DalviLin.Runtime.Settings.Current.GetSetting( "MaxCacheSize" );
                if ( string.IsNullOrEmpty( cacheSize ) )
                    cacheSize = "4";
                int cacheSizeValue;
                if ( !int.TryParse( cacheSize, out cacheSizeValue ) )
                    cacheSizeValue = 4;
                return cacheSizeValue;
            }
            set
            {
                int size = value;
                // Clamped to the range 4–999 before storing: 2 becomes 4 and 1500 becomes 999.
                if ( size < 4 )
                    size = 4;
                else if ( size > 999 )
                    size = 999;
                DalviLin.Runtime.Settings.Current.SetSetting( "MaxCacheSize", size.ToString() );
            }
        }

        private static long maxCacheSizeInBytes
        {
            get
            {
                // Multiplying by a long keeps the product out of int range: 4 gives 4,294,967,296
                // bytes.
                return MaxCacheSizeInGB * ( long )1024 * 1024 * 1024;
            }
        }

        public static string Root
        {
            get
            {
                // Re-derives the default when the root is null. The setter also creates the
                // folder.
                if ( rootFolder == null )
                    ResetRoot();
                return rootFolder;
            }
            set
            {
                rootFolder = value;
                Directory.CreateDirectory( rootFolder );
            }
        }

        public static void ResetRoot()
        {
            // Lower-cased so prefix tests in AddFileToCache match no matter which case the caller
            // used.
            rootFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Allador Cache" ).ToLower();
        }

        public static void BeginUpdate()
        {
            // Only the outermost call opens a transaction, and every call must be paired with
            // EndUpdate.
            startUpdateCount++;
            if ( startUpdateCount == 1 )
                db.BeginTransaction();
        }

        public static void EndUpdate()
        {
            startUpdateCount--;
            if ( startUpdateCount == 0 )
            {
                // The outermost EndUpdate commits, then runs the size check that was held back
                // while the count was above zero.
                db.CommitTransaction();
                AddFileToCachePrivate();
            }
        }

        public static void SetFileCRC( string filePath, string crc )
        {
            // The path is used exactly as given, unlike in AddFileToCache, so it matches a row
            // only in the stored relative lower-case form. A null crc is stored as an empty
            // string.
            db.ExecuteNonQuery( string.Format( @"UPDATE ""File"" SET CRC = '{1}' WHERE FilePath = '{0}'", filePath.Replace( "'", "''" ), ( crc ?? "" ).Replace( "'", "''" ) ) );
        }

        public static string GetFileCRC( string filePath )
        {
            using ( IDataReader reader = db.ExecuteReader( string.Format( "SELECT \"CRC\" FROM \"File\" WHERE \"FilePath\" = '{0}'", filePath.Replace( "'", "''" ) ) ) )
            {
                // Returns null when there is no row or the CRC is NULL.
                if ( reader.Read() && !reader.IsDBNull( 0 ) )
                    return reader.GetString( 0 );
            }
            return null;
        }

        public static void AddFileToCache( string filePath, int fileSize )
        {
            // An ungrouped file is stored with Guid.Empty as its group.
            AddFileToCache( filePath, Guid.Empty, fileSize );
        }

        public static void AddFileToCache( string filePath, Guid fileGroup, int fileSize )
        {
            // With root "c:\cache", the path "C:\Cache\Img\A.png" becomes "img\a.png". A path
            // outside the root is kept whole but still lower-cased.
            filePath = filePath.ToLower();
            if ( filePath.StartsWith( rootFolder ) )                 // Fix Case
                filePath = filePath.Remove( 0, rootFolder.Length ).TrimStart( '\\', '/' );  // No Root

            lock ( typeof( WebCache ) )
            {
                // Update the database
                int? existingSize = null;
                using ( IDataReader reader = db.ExecuteReader( string.Format( "SELECT Size FROM \"File\" WHERE FilePath = '{0}'", filePath.Replace( "'", "''" ) ) ) )
                {
                    if ( reader.Read() && !reader.IsDBNull( 0 ) )
                        existingSize = reader.GetInt32( 0 );
                }
                // A re-added file keeps the larger of its old and new sizes: old 500 and new 300
                // stores 500 and leaves the total unchanged.
                if ( existingSize != null )
                {
                    currentCacheSizeBytes -= existingSize.Value;
                    if ( existingSize.Value > fileSize )
                        fileSize = existingSize.Value;
                }
                currentCacheSizeBytes += fileSize;

                bool transactionStarted = db.BeginTransaction();
                try
                {
                    // REPLACE rewrites the whole row, so CRC goes back to NULL and LastAccessed
                    // moves to now.
                    db.ExecuteNonQuery( string.Format(
                        "REPLACE INTO \"File\" ( FilePath, FileGroup, LastAccessed, Size ) VALUES ( '{0}', '{1}', '{2}', {3} )",
                        filePath.Replace( "'", "''" ), fileGroup, TimeStamp.Encode( DateTime.Now ), fileSize
                    ) );
                    if ( fileGroup != Guid.Empty )
                        db.ExecuteNonQuery( string.Format( "REPLACE INTO \"FileGroup\" (\"FileGroup\",\"LastAccessed\") VALUES ( '{0}', '{1}' )", fileGroup, TimeStamp.Encode( DateTime.Now ) ) );
                }
                finally
                {
                    // Commits only when BeginTransaction reported opening a transaction here.
                    if ( transactionStarted )
                        db.CommitTransaction();
                }

                // Cleanup
                AddFileToCachePrivate();
            }
        }

        private static void AddFileToCachePrivate()
        {
            lock ( typeof( WebCache ) )
            {
                // Check cache size
                if ( startUpdateCount == 0 && currentCacheSizeBytes > maxCacheSizeInBytes )
                {
                    if ( cleanupThread == null )
                    {
                        cleanupThread = new ThreadStart( WebCache.Cleanup );
                        cleanupThread.BeginInvoke(
                            new AsyncCallback(
                                delegate( IAsyncResult ar )
                                {
                                    try
                                    {
                                        if ( ar.IsCompleted )
                                            cleanupThread.EndInvoke( ar );
                                    }
                                    catch
                                    {
                                    }
                                    // Clearing the field once the run completes lets the next
                                    // over-limit add start another cleanup.
                                    if ( ar.IsCompleted )
                                    {
                                        lock ( typeof( WebCache ) )
                                            cleanupThread = null;
                                    }
                                }
                            ),
                            null
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Removes a file and every other file that shares its group. The path is matched exactly
        /// as stored.
        /// </summary>
        public static void UnCacheFile( string filePath )
        {
            Dictionary<Guid, bool> fileGroups = new Dictionary<Guid, bool>();
            using ( IDataReader reader = db.ExecuteReader( string.Format( "SELECT FileGroup FROM File WHERE FilePath = '{0}'", filePath.Replace( "'", "''" ) ) ) )
            {
                while ( reader.Read() )
                    fileGroups[reader.GetGuid( 0 )] = true;
            }
            // An ungrouped file gets a group of its own so that only this file is removed.
            if ( fileGroups.Remove( Guid.Empty ) )
            {
                // An ungrouped file gets a new group of its own, because Cleanup deletes by group.
                Guid singleFileGroup = Guid.NewGuid();
                db.ExecuteNonQuery( "UPDATE \"File\" SET FileGroup = ? WHERE FilePath = ?", singleFileGroup.ToString(), filePath );
                fileGroups[singleFileGroup] = true;
            }
            if ( fileGroups.Count > 0 )
                Cleanup( fileGroups, 0 );
        }

        public static void Cleanup()
        {
            // With a 4 GB limit, a 4.5 GB total asks for 512 MB back. A total only 50 MB over is
            // raised to the 100 MB floor.
            long targetSize = currentCacheSizeBytes - maxCacheSizeInBytes;
            if ( targetSize < MIN_RECOVER_BYTES )
                targetSize = MIN_RECOVER_BYTES;

            Cleanup( new Dictionary<Guid, bool>(), targetSize );
        }

        /// <summary>
        /// First, under the lock, collects files to delete: the oldest entries until spaceToRecover
        /// drops to 0 or below, plus files in the given groups, then widens that to whole groups.
        /// Second, it deletes the files and their rows in one transaction.
        /// </summary>
        private static void Cleanup( Dictionary<Guid, bool> fileGroups, long spaceToRecover )
        {
            Dictionary<string, int> filesToDelete = new Dictionary<string, int>();
            lock ( typeof( WebCache ) )
            {
                // Find the files that aren't grouped and can be deleted
                IDataReader reader = db.ExecuteReader( "SELECT \"FilePath\",\"Size\",\"FileGroup\" FROM \"File\" ORDER BY \"LastAccessed\", \"FilePath\"" );
                try
                {
                    while ( reader.Read() )
                    {
                        string filePath = reader.GetString( 0 );
                        int fileSize = reader.GetInt32( 1 );
                        // Ungrouped rows hold Guid.Empty, which is never marked, so they are taken
                        // only by age.
                        Guid fileGroup = new Guid( reader.GetString( 2 ) );

                        // Rows arrive oldest first. A file is taken while bytes remain to recover
                        // or when its group is already marked, and taking a grouped file marks its
                        // group.
                        if ( spaceToRecover > 0 || fileGroups.ContainsKey( fileGroup ) )
                        {
                            if ( fileGroup != Guid.Empty )
                                fileGroups[fileGroup] = true;
                            int existingSize;
                            if ( filesToDelete.TryGetValue( filePath, out existingSize ) )
                            {
                                if ( fileSize > existingSize )
                                {
                                    spaceToRecover += existingSize;
                                    filesToDelete[filePath] = fileSize;
                                    spaceToRecover -= fileSize;

                                }
                            }
                            else
                            {
                                filesToDelete[filePath] = fileSize;
                                spaceToRecover -= fileSize;
                            }
                        }
                    }
                }
                finally
                {
                    reader.Dispose();
                }

                // Remove all the files that are in a group that will be removed
                foreach ( string filePath in filesToDelete.Keys )
                {
                    // Marks the non-empty group of each selected file.
                    reader = db.ExecuteReader( string.Format( "SELECT FileGroup FROM File WHERE FilePath = '{0}'", filePath.Replace( "'", "''" ) ) );
                    try
                    {
                        while ( reader.Read() )
                        {
                            Guid fileGroup = reader.GetGuid( 0 );
                            if ( fileGroup != Guid.Empty )
                                fileGroups[fileGroup] = true;
                        }
                    }
                    finally
                    {
                        reader.Dispose();
                    }
                }

                // Remove all the files that are in the group to be removed
                foreach ( Guid fileGroup in fileGroups.Keys )
                {
                    // Every file in a marked group joins the list, even a newer one, so more than
                    // the target can be freed.
                    reader = db.ExecuteReader( string.Format( "SELECT \"FilePath\",\"Size\" FROM \"File\" WHERE \"FileGroup\" = '{0}'", fileGroup ) );
                    try
                    {
                        while ( reader.Read() )
                        {
                            string filePath = reader.GetString( 0 );
                            int fileSize = reader.GetInt32( 1 );
                            filesToDelete[filePath] = fileSize;
                        }
                    }
                    finally
                    {
                        reader.Dispose();
                    }
                }
            }

            lock ( typeof( WebCache ) )
            {
                // Delete the files
                db.BeginTransaction();
                try
                {
                    foreach ( KeyValuePair<string, int> file in filesToDelete )
                    {
                        try
                        {
                            string fileName = file.Key;
                            // A path containing the database folder name followed by "/" stays
                            // both on disk and in the index. The test uses the lower-cased path
                            // and a forward slash only.
                            if ( fileName.ToLower().Contains( DalviLin.Runtime.Settings.Current.DatabaseFolderName + "/" ) )
                                continue;       // do not delete files that are part of a database file
                            // Relative keys are resolved against the current rootFolder, and
                            // rooted keys are used as they are.
                            if ( !Path.IsPathRooted( fileName ) ) fileName = Path.Combine( rootFolder, fileName );
                            File.Delete( fileName );
                            // The total and the row change only after File.Delete returns.
                            // File.Delete does not throw for a missing file, so a file already
                            // gone is still dropped from the index.
                            currentCacheSizeBytes -= file.Value;
                            db.ExecuteNonQuery( string.Format( "DELETE FROM \"File\" WHERE FilePath = '{0}'", file.Key.Replace( "'", "''" ) ) );
                        }
                        catch
                        {
                        }
                    }
                    if ( filesToDelete.Count > 0 )
                    {
                        // After any deletions, a public static CleanupExtractedAudioData method is
                        // called by reflection if its type can be loaded by name. Otherwise this
                        // step is skipped.
                        Type serverType = Type.GetType( "MultiVueCore.Server", false );
                        if ( serverType != null )
                        {
                            MethodInfo cleanFolks = serverType.GetMethod( "CleanupExtractedAudioData", BindingFlags.Static | BindingFlags.Public );
                            if ( cleanFolks != null )
                                cleanFolks.Invoke( null, null );
                        }
                    }
                }
                finally
                {
                    // Commits in finally, so rows deleted before an exception are still committed.
                    db.CommitTransaction();
                }
                
                // Remove any empty directories that might be hanging around
                CleanupEmptyFolders( rootFolder );
            }
        }

        /// <summary>
        /// Depth-first, so a folder left empty once its subfolders are removed is removed as well.
        /// The folder passed in is also deleted when it is empty.
        /// </summary>
        private static void CleanupEmptyFolders( string folderName )
        {
            foreach ( string folder in Directory.GetDirectories( folderName ) )
                CleanupEmptyFolders( folder );

            try
            {
                if ( Directory.GetFileSystemEntries( folderName ).Length == 0 )
                    Directory.Delete( folderName );
            }
            catch
            {
            }
        }
    }
}
