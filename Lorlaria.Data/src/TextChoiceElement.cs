/*
 * A text element that also records whether it is selected; the importer sets Selected for choices
 * marked with a leading asterisk.
 */
using System.Reflection;
using XSimDb;

namespace Lorlaria.Data
{
    public class TextChoiceElement : TextElement
    {
        private bool _selected;

        public object GetFieldValue(FieldInfo fi)
        {
            return fi.GetValue(this);
        }
        public void SetFieldValue(FieldInfo fi, object value)
        {
            fi.SetValue(this, value);
        }

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }
    }
}
