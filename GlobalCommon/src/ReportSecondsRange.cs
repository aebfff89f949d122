using System;

namespace GlobalCommon
{
    /// <summary>
    /// Used with XmlSerialization, the class represents a single seconds-range for 
    /// selecting reports from the server.  Server collects appropriate time information
    /// based upon seconds if users have tallied the total time used in the app.
    /// </summary>
    [Serializable]
    public class ReportSecondsRange :	IFormattable
    {
        private string	_secondsRange;
        private bool	_shortFormat;

        public ReportSecondsRange() : base()
        {
        }

        /// <summary>
        /// Create a range of seconds to be default that could be converted easily
        /// into hours for the server.  Possibly need to selectively format it according
        /// to different settings.
        /// </summary>
        /// <param name="secondsRange"></param>
        /// <param name="shortFormat"></param>
        public ReportSecondsRange(string secondsRange, bool shortFormat)
        {
            _secondsRange = secondsRange;
            _shortFormat = shortFormat;
        }

        /// <summary>
        /// The value of the SecondsRange to return from the ToString function;
        /// </summary>
        public string Value 
        { 
            get { return _secondsRange; }
            set { _secondsRange = value;}
        }
        
        /// <summary>
        /// are we formating in short-format for not (for compactness)?
        /// </summary>
        public bool ShortFormat
        {
            get { return _shortFormat; }
            set { _shortFormat = value; }
        }

        /// <summary>
        /// convert item to a string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Value is a comma list, and field 0 is not used. For example, "x,1,2" gives "1 Hour"
            // in short form and "1 - 2 Hours" in long form, while "x,8" gives "8+ Hours".
            string localValue = _secondsRange;
            string[] fields = localValue.Split(',');
            // A value with fewer than two fields throws here.
            string rangeValue = fields[1]; 

            if (fields.Length > 2)
            {
                if (ShortFormat)
                {
                    if (fields[1] == "1")
                        rangeValue = "1 Hour";
                    else 
                        rangeValue = fields[1] + " Hours";
                }
                else
                    rangeValue = rangeValue + " - " + fields[2];
            }
            else
                rangeValue += "+";

            // Only the long and open-ended forms reach this suffix, since the short form already
            // contains "Hour".
            if (!rangeValue.Contains("Hour"))
                rangeValue += " Hours";
            
            return rangeValue;
        }

        /// <summary>
        /// Convert to a string object.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="formatProvider"></param>
        /// <returns></returns>
        public string ToString(String format, IFormatProvider formatProvider)
        {
            string[] fields;

            switch (format)
            {
                // "L" gives the lower bound in seconds. For example, "x,2,5" gives 7200.
                case "l":
                case "L":
                    fields = Value.Split(',');
                    return ((Convert.ToInt32(fields[1])*3600)).ToString();

                case "h":
                case "H":
                    fields = Value.Split(',');
                    string ss;

                    // "H" gives the upper bound in seconds, using the lower bound when there is no
                    // upper one. For example, "x,2,5" gives 18000 and "x,8" gives 28800.
                    if (fields.Length > 2)
                        ss = fields[2];
                    else
                        ss = fields[1];

                    return ((Convert.ToInt32(ss)*3600)).ToString();
            }
            // Any other format, including null, falls back to the display text.
            return ToString(); // use default ToString;
        }
    }
}
