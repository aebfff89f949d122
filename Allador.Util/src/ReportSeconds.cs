/*
 * Two serializable types for report values that are held in seconds but shown in hours.
 * ReportSeconds wraps a whole number of seconds. It prints as whole hours and compares numerically
 * against other instances or boxed ints, otherwise by text. ReportSecondsRange wraps
 * comma-separated text whose second and optional third fields are hour counts. It prints them as
 * an hour range, and the "C" and "U" formats return the lower or upper bound converted to seconds.
 */
using System;
using System.Data.SQLite;

#pragma warning disable 0436

namespace Allador.Util
{
    [Serializable]
    public class ReportSeconds : IComparable, IConvertible
    {
        /// <summary>
        /// Raw seconds. The parameterless constructor leaves this at 0.
        /// </summary>
        private int _seconds;

        public ReportSeconds()
        { }

        public ReportSeconds( int seconds )
        {
            _seconds = seconds;
        }

        public int Value
        {
            get
            {
                return _seconds;
            }
            set
            {
                _seconds = value;
            }
        }

        public override string ToString()
        {
            // Integer division truncates: 5400 or 7199 seconds gives 1 and prints "1 Hour", while
            // 3599 gives 0 and prints "0 Hours".
            int hours = Value / 3600;
            return hours == 1 ? "1 Hour" : String.Concat( hours, " Hours" );
        }

        #region IComparable Members

        /// <summary>
        /// Another ReportSeconds or a boxed int compares numerically. Anything else compares the
        /// hours text against obj.ToString() with culture-sensitive string ordering, so a null obj
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo( object obj )
        {
            if ( obj is ReportSeconds )
                return _seconds.CompareTo( ( ( ReportSeconds )obj )._seconds );
            else if ( obj is int )
                return _seconds.CompareTo( ( int )obj );
            else
                return ToString().CompareTo( obj.ToString() );
        }

        #endregion

        #region IConvertible Members

        public TypeCode GetTypeCode()
        {
            // Type.GetTypeCode returns TypeCode.Object for a class that is not a built-in type.
            return Type.GetTypeCode( typeof( ReportSeconds ) );
        }

        public bool ToBoolean( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public char ToChar( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public sbyte ToSByte( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public byte ToByte( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public short ToInt16( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public ushort ToUInt16( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public int ToInt32( IFormatProvider provider )
        {
            // Convert.ToInt32 on an instance reaches this and gets raw seconds, not hours.
            return _seconds;
        }

        public uint ToUInt32( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public long ToInt64( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public ulong ToUInt64( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public float ToSingle( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public double ToDouble( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public decimal ToDecimal( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public DateTime ToDateTime( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public string ToString( IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        public object ToType( Type conversionType, IFormatProvider provider )
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    [Serializable]
    public class ReportSecondsRange : IFormattable
    {
        /// <summary>
        /// Comma-separated text. Field 0 is not read here. Field 1 is the lower hour count or
        /// "big", and field 2, when present, is the upper hour count.
        /// </summary>
        private string _secondsRange;
        private bool _shortFormat;

        public ReportSecondsRange()
        { }

        public ReportSecondsRange( string secondsRange, bool shortFormat )
        {
            _secondsRange = secondsRange;
            _shortFormat = shortFormat;
        }

        public string Value
        {
            get
            {
                return _secondsRange;
            }
            set
            {
                _secondsRange = value;
            }
        }

        public bool ShortFormat
        {
            get
            {
                return _shortFormat;
            }
            set
            {
                _shortFormat = value;
            }
        }

        public override string ToString()
        {
            // Needs at least one comma: text without one throws IndexOutOfRangeException at
            // hours[1], and a null Value throws NullReferenceException.
            string[] hours = Value.Split( ',' );
            string output = hours[1];
            // With an upper bound, the long form is "low-high", so ",2,4" gives "2-4". The short
            // form drops the upper bound and gives "2+", or "1" when field 1 is "big".
            if ( hours.Length > 2 )
            {
                if ( ShortFormat )
                {
                    if ( hours[1] == "big" )
                        output = "1";
                    else
                        output = hours[1] + "+";
                }
                else
                    output = output + "-" + hours[2];
            }
            else
                output += "+";
            // Only text without a dash gets the unit: "2-4" stays bare, "2+" becomes "2+ Hours",
            // and the short "big" case becomes "1 Hours".
            if ( !output.Contains( "-" ) )
                output += " Hours";
            return output;
        }

        #region IFormattable Members

        public string ToString( string format, IFormatProvider formatProvider )
        {
            switch ( format )
            {
                case "C":
                case "c":
                    // Lower bound in seconds: ",2,4" gives 7200. A non-numeric field such as "big"
                    // makes Convert.ToInt32 throw FormatException.
                    return ( Convert.ToInt32( Value.Split( ',' )[1] ) * 3600 ).ToString();
                case "U":
                case "u":
                    string[] secs = Value.Split( ',' );
                    // Upper bound in seconds when there is one, else the lower bound: ",2,4" gives
                    // 14400 and ",8" gives 28800.
                    return ( Convert.ToInt32( secs.Length > 2 ? secs[2] : secs[1] ) * 3600 ).ToString();
                default:
                    // Any other format, including null, falls back to the display text.
                    // formatProvider is ignored throughout.
                    return ToString();
            }
        }

        #endregion
    }
}
