using System.Reflection;
using XSimDb;

namespace Lorlaria.Data
{
    /// <summary>
    /// Another exam file whose questions this exam links to. The file name is kept relative to the
    /// folder of the exam that holds the reference.
    /// </summary>
    public class FileReference : Persistent
    {
        private string _filename;
        [NonPersistent]
        private Exam _exam;

        public object GetFieldValue(FieldInfo fi)
        {
            return fi.GetValue(this);
        }
        public void SetFieldValue(FieldInfo fi, object value)
        {
            fi.SetValue(this, value);
        }

        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        /// <summary>
        /// Loaded on first use through the exam that holds this reference, or null when that exam
        /// is not open.
        /// </summary>
        public Exam Exam
        {
            get
            {
                Exam referencedBy = Exam.FromDatabase(Database);
                if (_exam == null && referencedBy != null)
                    Exam.LoadReferencedExam(referencedBy, Filename, exam => _exam = exam);
                return _exam;
            }
        }
    }
}
