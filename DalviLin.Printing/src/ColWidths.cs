/*
 * Sparse map from column index to width. Unset columns read back as 0, which ColumnsContainer
 * replaces with a computed width.
 */
using System.Collections;

namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for ColWidths.
	/// </summary>
	public class ColWidths
	{
		internal Hashtable colWidths = new System.Collections.Hashtable();
		public ColWidths()
		{
		}

		public int this[int index] 
		{
			get
			{
				object val = this.colWidths[index];
				if (val == null)
					val = 0;
				return (int)val;
			}
			set
			{
				this.colWidths[index] = value;
			}
		}
	}
}
