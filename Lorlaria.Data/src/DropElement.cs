/*
 * A drop zone that links to its correct drag item and carries a group name, which gathers zones
 * into scoring rows, and a label.
 */
using XSimDb;

namespace Lorlaria.Data
{
	public class DropElement:ElementBase
	{
		public DropElement()
			: base()
		{
		}
		
		/// <summary>
		/// Kept as a Reference, and the property converts through that type's implicit conversions.
		/// </summary>
		private Reference<DragElement> _dragElement;
		public DragElement CorrectElement { get { return _dragElement; } set { _dragElement = value; } }

		public object GetFieldValue(System.Reflection.FieldInfo fi)
		{
			return fi.GetValue(this);
		}

		public void SetFieldValue(System.Reflection.FieldInfo fi, object value)
		{
			fi.SetValue(this, value);
		}

		private string _group;
		public string Group { get { return _group; } set { _group = value; } }

		private string _label;
		public string Label { get { return _label; } set { _label = value; } }
	}
}
