/*
 * A draggable answer item: a text element that a drop zone can name as its correct match.
 */
using XSimDb;

namespace Lorlaria.Data
{
	public class DragElement:TextElement
	{
		public DragElement()
			: base()
		{
		}

		public object GetFieldValue(System.Reflection.FieldInfo fi)
		{
			return fi.GetValue(this);
		}

		public void SetFieldValue(System.Reflection.FieldInfo fi, object value)
		{
			fi.SetValue(this, value);
		}
	}
}
