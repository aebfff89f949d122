/*
 * A question backed by a sim file name and instructions, scored from a numeric ratio at the start
 * of the answer string, with optional partial credit. ExportAsText writes its own fields before
 * handing over to the base question's export.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using XSimDb;

namespace Lorlaria.Data
{
    public class SimQuestion : QuestionBase
    {
        protected Reference<ElementBase> _instructionsElement;

        private string _simFile;
        private string _instructions;
        private bool _allowPartialScore;

        public object GetFieldValue(FieldInfo fi)
        {
            return fi.GetValue(this);
        }
        public void SetFieldValue(FieldInfo fi, object value)
        {
            fi.SetValue(this, value);
        }

        /// <summary>
        /// Only the text before the first macron is parsed, using the current culture; with partial
        /// score "0.5¯x" gives 0.5, without it gives 0, and 1.2 gives 1. Null or unparsable answers
        /// score 0.
        /// </summary>
        public override double CalculateScore(string answer)
        {
            if (answer != null)
            {
                string[] parts = answer.Split(new[] {'¯'});
                double ratio;
                if (parts.Length > 0 && Double.TryParse(parts[0], out ratio))
                {
                    return AllowPartialScore ? ratio : (ratio >= 1 ? 1 : 0);
                }
            }
            return 0;
        }
        public string SimFile
        {
            get { return _simFile; }
            set { _simFile = value; }
        }
        public string Instructions
        {
            get { return _instructions; }
            set { _instructions = value; }
        }
        public ElementBase InstructionsElement
        {
            get
            {
                return _instructionsElement;
            }
            set
            {
                _instructionsElement = value;
            }
        }
        public bool AllowPartialScore
        {
            get { return _allowPartialScore; }
            set { _allowPartialScore = value; }
        }
        public override void ExportAsText(StreamWriter sw)
        {
            sw.WriteLine("--SimQuestion--");
            sw.WriteLine(ExportFlowAsText(Instructions));
            sw.WriteLine("--SimFile--");
            sw.WriteLine(SimFile);
            base.ExportAsText(sw);
        }
    }
}
