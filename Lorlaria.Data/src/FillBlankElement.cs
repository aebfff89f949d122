using System.Reflection;
using XSimDb;

namespace Lorlaria.Data
{
    /// <summary>
    /// A blank in a fill-in-the-blank question: its text, the answer and the other answers that
    /// also count, and whether the answers are offered in a drop-down list.
    /// </summary>
    public class FillBlankElement : TextElement
    {
        private string _answer;
        private string[] _alternateAnswers = new string[0];
        private bool _useDropDown;

        public object GetFieldValue(FieldInfo fi)
        {
            return fi.GetValue(this);
        }
        public void SetFieldValue(FieldInfo fi, object value)
        {
            fi.SetValue(this, value);
        }

        public string Answer
        {
            get { return _answer; }
            set { _answer = value; }
        }

        /// <summary>
        /// With a drop-down list these are only the other choices shown; typed in, each counts as
        /// right too.
        /// </summary>
        public string[] AlternateAnswers
        {
            get { return _alternateAnswers; }
            set { _alternateAnswers = value; }
        }

        public bool UseDropDown
        {
            get { return _useDropDown; }
            set { _useDropDown = value; }
        }
    }
}
