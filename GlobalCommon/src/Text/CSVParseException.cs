/*
 * Message-only exception thrown by CsvHeader when the header row is empty.
 */
using System;

namespace GlobalCommon.Text
{
	public class CSVParseException : Exception
	{
		public CSVParseException(string message) : base(message)
		{
		}
	}
}
