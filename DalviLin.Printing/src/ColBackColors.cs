/*
 * Sparse map from column index to background colour, kept in a Hashtable. Unset columns read back
 * as Transparent, which ColumnsContainer treats as no fill.
 */
using System.Collections;
using System.Drawing;

namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for ColBackColors.
	/// </summary>
	public class ColBackColors
	{
		internal Hashtable colors = new System.Collections.Hashtable();
		public ColBackColors()
		{
		}

		public Color this[int index] 
		{
			get
			{
				object val = this.colors[index];
				if (val == null)
					val = Color.Transparent;
				return (Color)val;
			}
			set
			{
				this.colors[index] = value;
			}
		}
	}
}
