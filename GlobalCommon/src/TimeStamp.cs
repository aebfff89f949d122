/*
 * Packs a DateTime into a fixed-width 15-character hexadecimal string and parses it back, so
 * timestamps kept as text in metadata strings and XML attributes round-trip. Decode depends on the
 * exact field widths that Encode writes.
 */
using System;

namespace GlobalCommon
{
    public static class TimeStamp
    {
        public static readonly DateTime Min = new DateTime(2000, 01, 01);
        public static readonly string MinStr = Encode(new DateTime(2000, 01, 01));

        public static string Encode(this DateTime dateTime)
        {
            return Encode(dateTime, false);
        }

        public static string Encode(DateTime dateTime, bool discardMilliseconds)
        {
            // Field widths are 3, 1, 2, 2, 2, 2 and 3 hex digits. For example, 2000-01-01 gives
            // 7D0 + 1 + 01 + 000000 + 000 = "7D0101000000000". The month fits in one digit because
            // 12 is C, and the layout holds only for years up to 4095 (FFF).
            return dateTime.Year.ToString("X3") +
                   dateTime.Month.ToString("X1") +
                   dateTime.Day.ToString("X2") +
                   dateTime.Hour.ToString("X2") +
                   dateTime.Minute.ToString("X2") +
                   dateTime.Second.ToString("X2") +
                   (discardMilliseconds ? 0.ToString("X3") : dateTime.Millisecond.ToString("X3"));
        }

        public static DateTime Decode(string timeStampString)
        {
            // The offsets mirror Encode's widths, so the string needs at least 15 characters or
            // Substring throws. The DateTimeKind is not stored, so the result is Unspecified.
            return new DateTime(Convert.ToInt32(timeStampString.Substring(0, 3), 16), // year
                                Convert.ToInt32(timeStampString.Substring(3, 1), 16), // month
                                Convert.ToInt32(timeStampString.Substring(4, 2), 16), // day
                                Convert.ToInt32(timeStampString.Substring(6, 2), 16), // hour
                                Convert.ToInt32(timeStampString.Substring(8, 2), 16), // minute
                                Convert.ToInt32(timeStampString.Substring(10, 2), 16), // second
                                Convert.ToInt32(timeStampString.Substring(12, 3), 16)); // millisecond
        }
    }
}
