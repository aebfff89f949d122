/*
 * Holds one CSV data row, split by StringUtils.ConvertCSVToStringArray after trimming, and returns
 * its values by position or, through a shared CsvHeader, by column name.
 */
using System;

namespace GlobalCommon.Text
{
	public class CsvLine
	{
		private readonly CsvHeader _header;
		private readonly string[] _values;

		public CsvLine(CsvHeader header, string lineText)
		{
			lineText=lineText.Trim();
			_header=header;
			_values=StringUtils.ConvertCSVToStringArray(lineText);
		}

		public string this[int index]
		{
            get { return _values[index]; }
		}
		public string this[string columName]
		{
			get
			{
                // A null header, or a name whose index lies past this row's values, ends here and
                // is rethrown as a missing-column exception.
                try
                {
                    if (_header == null)
                        throw new Exception("This indexer cannot be used without a CSVHeader");
                    int index = _header.GetColumnIndex(columName);
                    // A name absent from the header gives an empty string rather than an error.
                    if (index == -1) return String.Empty;
                    return _values[index];
                }
                catch
                {
                    throw new Exception("Columm is missing: " + columName);
                }

			}
		}

		public int ValueCount
		{
			get { return _values.Length; }
		}


	}
}
