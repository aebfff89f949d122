using System;
using System.IO;

namespace GlobalCommon.IO
{
    /// <summary>
    /// represents the meta data for a file
    /// </summary>
    public class FileMetadata
    {
        /// <summary>
        /// CRC and size decide whether two files are the same. The timestamp only chooses a side
        /// when they differ.
        /// </summary>
        public readonly uint CRC;
        public readonly DateTime TimeStamp;
        public readonly long FileSize;

        /// <summary>
        /// Create the file meta data from existing information.  Used by the other static functions
        /// to create the object.
        /// </summary>
        /// <param name="crc"></param>
        /// <param name="timeStamp"></param>
        /// <param name="fileSize"></param>
        private FileMetadata(uint crc, DateTime timeStamp, long fileSize)
        {
            CRC = crc;
            TimeStamp = timeStamp;
            FileSize = fileSize;
        }

        /// <summary>
        /// Create meta data from an existing meta data string.
        /// </summary>
        /// <param name="metadataStr">the metadata</param>
        /// <returns></returns>
        public static FileMetadata CreateFromMetadataStr(string metadataStr)
        {
            DecodeMetadata(metadataStr, out uint crc, out DateTime timestamp, out long fileSize);
            return new FileMetadata(crc, timestamp, fileSize);
        }

        /// <summary>
        /// Convert a local date and time to UTC.  The DateTime.UtcNow functions appear to be broken.  Seems
        /// that the offset from UTC is not being applied to the current time.  This small function adjusts
        /// for that flaw so we can compare times from different computers, or the same computer if the timezone
        /// or daylight savings change.
        /// </summary>
        /// <param name="dt">a local time to convert to UTG</param>
        /// <returns></returns>
        public static DateTime LocalToUTC(DateTime dt)
        {
            // This applies the offset in effect now, not the one in effect at dt. Converting with
            // UTCToLocal therefore returns the original dt exactly.
            TimeSpan offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            return dt.Subtract(offset);
        }

        /// <summary>
        /// Convert a UTC date and time to the local date and time.
        /// </summary>
        /// <param name="dt">UTC time to convert back to local time.</param>
        /// <returns></returns>
        public static DateTime UTCToLocal(DateTime dt)
        {
            TimeSpan offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            return dt.Add(offset);
        }

        /// <summary>
        /// Get the timestamp for a file in local time.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static DateTime GetLastWriteTime(string filename)
        {
            // The UTC file time is shifted by the current offset, which keeps it consistent with
            // the values written by ToString.
            return UTCToLocal(File.GetLastWriteTimeUtc(filename));
        }
        
        /// <summary>
        /// Set the timestamp for the file to the specified local time.
        /// </summary>
        /// <param name="filename">the file to set the local timestamp data on</param>
        /// <param name="newTimestamp">the local timestamp to set the file.</param>
        public static void SetLastWriteTime(string filename, DateTime newTimestamp)
        {
            // Reverses the shift done in GetLastWriteTime, so setting then getting a timestamp
            // returns the same local value.
            File.SetLastWriteTimeUtc(filename, LocalToUTC(newTimestamp));
        }

        /// <summary>
        /// Get the filesize for the specified file.
        /// </summary>
        /// <param name="filename">the file to get the size for.</param>
        /// <returns>the filesize for the specified file.</returns>
        public static long GetFileSize(string filename)
        {
            long sz;
            // Opening the file requires read access and fails if the file is missing or locked.
            // The stream is closed before returning.
            using (FileStream f = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                sz = f.Length;
            }
            return sz;
        }

        /// <summary>
        /// Create the meta data from the specified file's CRC, TimeStamp, and FileSize
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static FileMetadata CreateFromFile(string filename)
        {
            // The file is opened three times here, once per field. A change between the reads can
            // mix values from different states of the file.
            return new FileMetadata(CRC32.GetCRC(filename), GetLastWriteTime(filename), GetFileSize(filename));
        }

        /// <summary>
        /// Convert the object to a meta data string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The timestamp is stored as UTC in TimeStamp hex form. DecodeMetadata converts it
            // back to local time.
            return $"CRC={CRC},Timestamp={GlobalCommon.TimeStamp.Encode(LocalToUTC(TimeStamp))},FileSize={FileSize}";
        }

        /// <summary>
        /// Converts the metadata string to items.
        /// </summary>
        /// <param name="metadata">the metadata to decode</param>
        /// <param name="crc">[output] the file crc</param>
        /// <param name="timestamp">[output] the local timestamp</param>
        /// <param name="fileSize">[output] the filesize</param>
        private static void DecodeMetadata(string metadata, out uint crc, out DateTime timestamp, out long fileSize)
        {
            crc = 0;
            // These defaults are never returned, because a missing field throws below.
            timestamp = DateTime.Now;
            fileSize = -1;
            // decode the "metadata" file into items
            // format: CRC=###,Timestamp=#########,FileSize=#
            // need to decode the CRC, TimeStamp and FileSize under
            // any order.
            bool haveCRC = false;
            bool haveTimestamp = false;
            bool haveFileSize = false;
            // Fields may appear in any order and names are case-insensitive. Unknown names are
            // ignored, and a repeated name keeps its last value.
            foreach (string item in metadata.Split(','))
            {
                // An item without '=' has no second element, so reading item2[1] throws
                // IndexOutOfRangeException.
                string[] item2 = item.Split('=');
                if (String.Compare(item2[0], "CRC", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    crc = Convert.ToUInt32(item2[1]);
                    haveCRC = true;
                }
                else if (String.Compare(item2[0], "Timestamp", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    timestamp = UTCToLocal(GlobalCommon.TimeStamp.Decode(item2[1]));
                    haveTimestamp = true;
                }
                else if (String.Compare(item2[0], "FileSize", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    fileSize = Convert.ToInt64(item2[1]);
                    haveFileSize = true;
                }
            }
            // All three fields are required. A string with any one missing raises
            // MetaDataException.
            if (haveCRC != true || haveTimestamp != true || haveFileSize != true)
                throw new MetaDataException("Metadata missing information");

        }

        /// <summary>
        /// compare two sets of metadata to see which one we should select.  The localMetadata is assumed
        /// to representing the local metadata, and the serverMetadata is assumed to represent the server
        /// version of the metadata.
        /// </summary>
        /// <param name="localMetadata">the file on the local computer</param>
        /// <param name="serverMetadata">data object decoded from metadata</param>
        /// <returns></returns>
        public static FileMetadataComparison CompareMetadata(FileMetadata localMetadata, FileMetadata serverMetadata)
        {
            // A null server value is checked first, so two nulls give PreferLocal here.
            if (serverMetadata == null)
                return FileMetadataComparison.PreferLocal;
            else if (localMetadata == null)
                return FileMetadataComparison.PreferServer;
            else if (localMetadata.CRC == serverMetadata.CRC && localMetadata.FileSize == serverMetadata.FileSize)
                return FileMetadataComparison.Same;
            else if (localMetadata.TimeStamp >= serverMetadata.TimeStamp)
                return FileMetadataComparison.PreferLocal;
            else
                return FileMetadataComparison.PreferServer; 
        }

        /// <summary>
        /// Compare two sets of metadata to see which one should be selected.  The localMetadata is assumed to be
        /// the local metaedata string, and the serverMetadata is assumed to be the server's metadata string.
        /// </summary>
        /// <param name="localMetadata">the file on the local computer</param>
        /// <param name="serverMetadata">metadata string decoded from the server</param>
        /// <returns>which metadata is chosen given these two choices.</returns>
        public static FileMetadataComparison CompareMetadata( string localMetadata, string serverMetadata)
        {
            // Identical strings, including both null, are treated as Same without decoding.
            if (localMetadata == serverMetadata)
            {
                // local file and server file match exactly
                return FileMetadataComparison.Same;
            }
            else if (serverMetadata == null)
            {
                // a timeout could happen
                return FileMetadataComparison.PreferLocal;
            }
            else if (localMetadata == null)
                return FileMetadataComparison.PreferServer;
            else
            {
                // the two files differ, need to decode to see which information we have.
                DecodeMetadata(localMetadata, out uint crc, out DateTime timestamp, out long fileSize);
                // A malformed string on either side throws here, either MetaDataException or a
                // conversion error.
                DecodeMetadata(serverMetadata, out uint srvCrc, out DateTime srvTimestamp, out long srvFileSize);
                
                // Matching CRC and size means Same even when the timestamps differ.
                if (crc == srvCrc && fileSize == srvFileSize)
                {
                    // the files are the same
                    return FileMetadataComparison.Same;
                }
                else if (timestamp > srvTimestamp)
                {
                    // the local file is active
                    return FileMetadataComparison.PreferLocal;
                }
                else
                {
                    // the server file is active
                    return FileMetadataComparison.PreferServer;
                }
            }

        }

        /// <summary>
        /// The extension becomes part of the name. "a.dat" gives "a_dat_meta.txt", while both "a."
        /// and "a" give "a__meta.txt".
        /// </summary>
        public static string GetMetadataFilename(string filename)
        {

            string metadataOut;
            // need to change this from
            // xxxxx.dat
            // to 
            // xxxxx_dat_meta.txt
            int index = filename.LastIndexOf('.');
            if (index > -1)
            {
                metadataOut = filename.Substring(0, index) + '_';
                // A trailing dot has no extension after it, so only the underscore is kept.
                if (index < filename.Length - 1)
                    metadataOut += filename.Substring(index + 1);
            }
            else
                metadataOut = filename + "_";

            metadataOut += "_meta.txt";
            return metadataOut;
        }
    }

    /// <summary>
    /// Indicates that there is a problem with the metadata
    /// </summary>
    public class MetaDataException : Exception
    {
        public MetaDataException(string msg) : base(msg)
        {
        }
    }
}
