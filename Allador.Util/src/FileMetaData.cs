/*
 * Describes a file by its CRC, last write time and size, built either from the file on disk or
 * from a comma-separated key=value string, and written back in that same form by ToString.
 * Timestamps are held as local time and shifted to UTC by the current zone offset before encoding.
 * The two CompareMetadata overloads decide whether a local or server copy wins: a missing side
 * loses, matching CRC and size means Same, otherwise the newer timestamp wins.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using GlobalCommon;
using GlobalCommon.IO;

namespace Allador.Util
{
	public class FileMetadata
	{
		public readonly uint CRC;
		public readonly DateTime TimeStamp;
		public readonly long FileSize;
		public const string MetadataExtension = AlladorFileExtension.Metadata;

		private FileMetadata(uint crc, DateTime timeStamp, long fileSize)
		{
			this.CRC = crc;
			this.TimeStamp = timeStamp;
			this.FileSize = fileSize;
		}

		//crc and timestamp saved with filename itself...this is importand for undelete purposes
		public static FileMetadata CreateFromMetadataStr(string metadataStr)
		{
			uint crc;
			DateTime timestamp;
			long fileSize;

			ReadMetadataStr(metadataStr, out crc, out timestamp, out fileSize);
			return new FileMetadata(crc, timestamp, fileSize);
		}

		public static DateTime LocalToUTC(DateTime dt)
		{
			// The offset is taken for the current moment, not for dt, so every date is shifted by
			// the same amount whatever its season.
			TimeSpan utcOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
			return dt.Subtract(utcOffset);
		}

		public static DateTime UTCToLocal(DateTime dt)
		{
			TimeSpan utcOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
			return dt.Add(utcOffset);
		}

		public static DateTime GetLastWriteTime(string filename)
		{
			// Applies the same current offset that SetLastWriteTime removes, so the two
			// round-trip.
			return UTCToLocal(File.GetLastWriteTimeUtc(filename));
		}

		public static void SetLastWriteTime(string filename, DateTime newTimestamp)
		{
			File.SetLastWriteTimeUtc(filename, LocalToUTC(newTimestamp));
		}

		public static long GetFileSize(string filename)
		{
			long size;
			// Opening the file means a missing or locked file throws here rather than returning a
			// size.
			using ( FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read) )
				size = fs.Length;

			return size;
		}
		public static FileMetadata CreateFromFile(string filename)
		{
			return new FileMetadata(CRC32.GetCRC(filename), GetLastWriteTime(filename), GetFileSize(filename));
		}

		//save with filename itself...this is importand for undelete purposes
		public override string ToString()
		{
			// Produces e.g. "CRC=12345,Timestamp=<encoded UTC>,FileSize=1024", the shape
			// ReadMetadataStr parses back.
			return String.Format("CRC={0},Timestamp={1},FileSize={2}", CRC, GlobalCommon.TimeStamp.Encode(FileMetadata.LocalToUTC(TimeStamp)), FileSize);
		}

		//save with filename itself...this is importand for undelete purposes
		private static void ReadMetadataStr(string metadataString, out uint crc, out DateTime timestamp, out long fileSize)
		{
			// Placeholders only; the method throws unless all three keys were found.
			crc = 0;
			timestamp = DateTime.Now;
			fileSize = -1;

			bool havecrc = false;
			bool havedate = false;
			bool havesize = false;

			foreach ( string s in metadataString.Split(new char[] { ',' }) )
			{
				// Unknown keys are skipped and a repeated key overwrites the earlier value; a
				// known key with no '=' makes kv[1] throw IndexOutOfRangeException.
				string[] kv = s.Split(new char[] { '=' });
				if ( string.Compare(kv[0], "crc", StringComparison.InvariantCultureIgnoreCase) == 0 )
				{
					crc = Convert.ToUInt32(kv[1]);
					havecrc = true;
				}
				else if ( string.Compare(kv[0], "timestamp", StringComparison.InvariantCultureIgnoreCase) == 0 )
				{
					timestamp = UTCToLocal(GlobalCommon.TimeStamp.Decode(kv[1]));
					havedate = true;
				}
				else if ( string.Compare(kv[0], "filesize", StringComparison.InvariantCultureIgnoreCase) == 0 )
				{
					fileSize = Convert.ToInt64(kv[1]);
					havesize = true;
				}
			}
			if ( !havecrc || !havedate || !havesize )
				throw new MetaDataException("Metadata string is incorrect");
		}

		/// <summary>
		/// Server null is tested first, so two nulls give PreferLocal; equal timestamps also give
		/// PreferLocal.
		/// </summary>
		public static FileMetadataComparison CompareMetadata(FileMetadata localMetadata, FileMetadata serverMetadata)
		{
			//meta has changed -- need to decide what to do
			if ( serverMetadata == null )//file has been locally added as a new file
				return FileMetadataComparison.PreferLocal;
			else if ( localMetadata == null )
				return FileMetadataComparison.PreferServer;
			else if ( localMetadata.CRC == serverMetadata.CRC && localMetadata.FileSize == serverMetadata.FileSize )
				return FileMetadataComparison.Same;
			else if ( localMetadata.TimeStamp >= serverMetadata.TimeStamp )
				return FileMetadataComparison.PreferLocal;
			else
				return FileMetadataComparison.PreferServer;
		}

		public static FileMetadataComparison CompareMetadata(string localMetadata, string serverMetadata)
		{
			// Identical strings, including both null, are Same without parsing.
			if ( localMetadata == serverMetadata )
				return FileMetadataComparison.Same;
			//meta has changed -- need to decide what to do
			else if ( serverMetadata == null )//file has been locally added as a new file
				return FileMetadataComparison.PreferLocal;
			else if ( localMetadata == null )
				return FileMetadataComparison.PreferServer;
			else
			{
				uint crc;
				DateTime timestamp;
				long fileSize;
				FileMetadata.ReadMetadataStr(localMetadata, out crc, out timestamp, out fileSize);

				uint servercrc;
				DateTime serverTimestamp;
				long serverFileSize;
				FileMetadata.ReadMetadataStr(serverMetadata, out servercrc, out serverTimestamp, out serverFileSize);

				// The test here is strict, so equal timestamps give PreferServer, unlike the
				// object overload.
				if ( crc == servercrc && fileSize == serverFileSize )
					return FileMetadataComparison.Same;
				else if ( timestamp > serverTimestamp )
					return FileMetadataComparison.PreferLocal;
				else
					return FileMetadataComparison.PreferServer;
			}
		}

		/// <summary>
		/// Folds the extension into the name: "report.txt" becomes "report_txt.meta", "name."
		/// becomes "name_.meta", "README" becomes "README_.meta".
		/// </summary>
		public static string GetMetadataFilename(string filename)
		{
			string base_filename;
			int extIx = filename.LastIndexOf('.');
			if ( extIx > -1 )
			{
				base_filename = filename.Substring(0, extIx) + '_';
				if ( extIx < filename.Length - 1 )
					base_filename += filename.Substring(extIx + 1);
			}
			else
				base_filename = filename + '_';
			base_filename += ".meta";
			return base_filename;
		}
	}

	public class MetaDataException : Exception
	{
		public MetaDataException(string msg)
			: base(msg)
		{
		}
	}
}
