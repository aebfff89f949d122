/*
 * Maps the column names in a CSV header row to their zero-based positions so that values in later
 * rows can be found by name. The constructor splits the trimmed header with
 * StringUtils.ConvertCSVToStringArray and records each name's position. GetColumnIndex returns -1
 * for a name it does not know.
 */
using System;
using System.Collections;

namespace GlobalCommon.Text
{
	public class CsvHeader
	{
        /// <summary>
        /// Keys are compared without regard to case, so "Name" and "NAME" resolve to the same
        /// column.
        /// </summary>
        Hashtable _columnIndexes=System.Collections.Specialized.CollectionsUtil.CreateCaseInsensitiveHashtable();

		public CsvHeader(string header)
		{
			if (header == null)
				throw new ArgumentNullException("header");

			header = header.Trim();

            // A null header throws ArgumentNullException, but a blank or whitespace-only one
            // throws CSVParseException.
            if (header.Length < 1)
            {
                throw new CSVParseException("CSV File has no header row");
            }
				
			int columnIndex=0;
			foreach (string columnName in StringUtils.ConvertCSVToStringArray(header))
			{
				// A repeated column name keeps the index of its last occurrence.
				_columnIndexes[columnName]=columnIndex;
				columnIndex++;
			}
		}
		public int GetColumnIndex(string columnName)
		{
            object index = _columnIndexes[columnName];
            if (index == null)
                return -1;

            return (int)index;
		}
	}
}
