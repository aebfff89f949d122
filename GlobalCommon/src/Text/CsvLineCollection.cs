/*
 * Typed CollectionBase wrapper that stores CsvLine rows, with an index getter and Add.
 */
using System.Collections;

namespace GlobalCommon.Text
{
	public class CsvLineCollection : CollectionBase
	{
		public CsvLine this[int index] 
		{
            get { return ((CsvLine)List[index]); }
		}

		public void Add(CsvLine line)
		{
			List.Add(line); 
		}

	}
}
