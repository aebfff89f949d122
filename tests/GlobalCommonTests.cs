using System;
using System.Collections.Generic;
using System.IO;
using GlobalCommon;
using GlobalCommon.IO;
using GlobalCommon.Text;
using Xunit;

namespace DalviLin.Tests
{
	// The logger is process-wide: its test runs alone, after the others.
	[CollectionDefinition("Logger", DisableParallelization = true)]
	public class LoggerCollection
	{
	}

	public class GlobalCommonTests
	{
		[Fact]
		public void CsvParsesQuotedFieldsByHeaderName()
		{
			CsvParser parser = new CsvParser();
			// Header names match in any case, a quoted field keeps its comma, and the trailing
			// empty field reads as "".
			parser.Parse("Name,City\r\n\"Doe, Jane\",Boston\r\nSmith,,");
			Assert.Equal("Doe, Jane", parser.Lines[0]["name"]);
			Assert.Equal("Boston", parser.Lines[0]["CITY"]);
			Assert.Equal("", parser.Lines[1]["City"]);
			Assert.Equal("", parser.Lines[0]["Missing"]);
		}

		[Fact]
		public void CsvRejectsMissingHeaderAndShortLine()
		{
			// A header line of blanks only counts as no header.
			Assert.Throws<CSVParseException>(() => new CsvParser().Parse("  \nA,B"));
			CsvParser parser = new CsvParser();
			parser.Parse("A,B,C\n1");
			Exception e = Assert.Throws<Exception>(() => parser.Lines[0]["C"]);
			Assert.Contains("C", e.Message);
		}

		[Fact]
		public void SerialRoundTripsAndRejectsBadChecksum()
		{
			string serial = SerialNumbers.EncodeSerial(1234, 56);
			Assert.Equal(19, serial.Length);
			Assert.True(SerialNumbers.DecodeSerial(serial.ToLower(), out uint cdId, out uint index));
			Assert.Equal(1234u, cdId);
			Assert.Equal(56u, index);

			// Whatever the first character is, this picks a different digit, so the checksum no
			// longer matches.
			char first = serial[0] == '2' ? '3' : '2';
			Assert.False(SerialNumbers.DecodeSerial(first + serial.Substring(1), out cdId, out index));
			Assert.False(SerialNumbers.DecodeSerial("not a serial", out cdId, out index));
		}

		[Fact]
		public void PasswordHashIsPrefixedSha256()
		{
			// The expected text is fixed, so any change to the hashing stops hashes that are
			// already stored from matching.
			Assert.Equal("HV\r\nOHMCqx+lyt5d4JfrqvelbiiTNpcda5TfzgKjWpAIpWR=", StringUtils.GeneratePasswordHashString("hello"));
		}

		[Fact]
		public void TimeStampRoundTrips()
		{
			DateTime t = new DateTime(2021, 12, 31, 23, 59, 58, 765);
			Assert.Equal("7E5C1F173B3A2FD", TimeStamp.Encode(t));
			Assert.Equal(t, TimeStamp.Decode(TimeStamp.Encode(t)));
			// Passing true drops the milliseconds: 58.765 s decodes as 58 s.
			Assert.Equal(new DateTime(2021, 12, 31, 23, 59, 58), TimeStamp.Decode(TimeStamp.Encode(t, true)));
		}

		[Fact]
		public void FileMetadataCarriesCrcAndCompares()
		{
			string f = Path.GetTempFileName();
			File.WriteAllText(f, "123456789");
			FileMetadata local = FileMetadata.CreateFromFile(f);
			// 0xCBF43926 is the standard CRC-32 check value for "123456789".
			Assert.Equal(0xCBF43926u, local.CRC);
			Assert.Equal(9, local.FileSize);

			FileMetadata again = FileMetadata.CreateFromMetadataStr(local.ToString());
			Assert.Equal(local.CRC, again.CRC);
			Assert.Equal(FileMetadataComparison.Same, FileMetadata.CompareMetadata(local.ToString(), again.ToString()));

			// A timestamp one day ahead makes the server copy newer. Without a Timestamp the
			// comparison throws.
			string newer = "CRC=1,FileSize=9,Timestamp=" + TimeStamp.Encode(DateTime.UtcNow.AddDays(1));
			Assert.Equal(FileMetadataComparison.PreferServer, FileMetadata.CompareMetadata(local.ToString(), newer));
			Assert.Throws<MetaDataException>(() => FileMetadata.CompareMetadata(local.ToString(), "CRC=1,FileSize=9"));
			// The dot becomes an underscore and "_meta.txt" is appended.
			Assert.Equal("a_dat_meta.txt", FileMetadata.GetMetadataFilename("a.dat"));
			File.Delete(f);
		}

	}

	[Collection("Logger")]
	public class LoggerTests
	{
		class ListLog : ILogProvider
		{
			public List<string> Lines = new List<string>();
			public void Log(string message) { Lines.Add(message); }
			public void Log(string message, bool isCriticalError) { Lines.Add((isCriticalError ? "!" : "") + message); }
			public void ClearLog() { Lines.Clear(); }
			public bool IsEnabled { get { return true; } }
		}

		[Fact]
		public void LoggerForwardsToTheCurrentProviderOnly()
		{
			Logger.LogProvider = null;
			Logger.Log("dropped");
			Assert.False(Logger.IsEnabled);

			ListLog log = new ListLog();
			Logger.LogProvider = log;
			Logger.Log("a");
			Logger.Log("b", true);
			Assert.Equal(new[] { "a", "!b" }, log.Lines);
			Logger.ClearLog();
			Assert.Empty(log.Lines);
			// The provider is set back to null so no later code logs into this list.
			Logger.LogProvider = null;
		}
	}
}
