using System;
using GlobalCommon;

namespace GlobalCommon.Text
{
	public class CsvParser
	{
		private CsvHeader _header;
		private readonly CsvLineCollection _lines=new CsvLineCollection();

		public CsvParser()
		{
		}

        public CsvLineCollection Lines
		{
			get { return _lines; }
		}

		public void Parse(string text)
		{
			if (text == null)
				throw  new ArgumentNullException("text");

			// Splitting only on '\n' means a quoted value that contains a newline is broken across
			// two lines.
			string[] lines=text.Split(new char[] {'\n'});
			// The first line is always the header. Every later line, except a trailing empty
			// one, becomes a CsvLine.
			_header=new CsvHeader(lines[0]);
			for (int index=1; index < lines.Length - (lines[lines.Length - 1].Length == 0 ? 1 : 0); index++)
				_lines.Add(new CsvLine(_header, lines[index]));
		}
}
	}
