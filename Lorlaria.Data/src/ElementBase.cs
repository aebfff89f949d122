/*
 * Abstract persistent base for question elements, offering reflective get and set of any field on
 * the instance.
 */
using XSimDb;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Lorlaria.Data
{
	public abstract class ElementBase:XSimDb.Persistent
	{
		protected ElementBase()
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
