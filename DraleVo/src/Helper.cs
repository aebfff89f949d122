/*
 * Lenient string parsers that return 0, an empty string or null instead of throwing.
 * parseFilterType chains parseFirstElement and parseInt to read the integer before the first
 * colon.
 */
using System;

namespace DraleVo
{
    public static class Helper
    {
        #region parsing
        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text. For example, "12abc" gives
        /// 0.
        /// </summary>
        public static int parseInt(string s)
        {
            int val = 0;

            try
            {
                if (s != null && s.Length > 0)
                {
                    val = int.Parse(s);
                }
            }
            catch
            {
            }

            return val;
        }

        public static int parseFilterType(string ftype)
        {
            int val = 0;

            // For example, "3:foo" gives 3, while "x:3" gives 0.
            if (ftype == null || ftype.Length == 0)
            {
                return val;
            }

            string s = parseFirstElement(ftype, ":");
            val = parseInt(s); 

            return val;
        }

        public static string parseFirstElement(string ftype, string split)
        {            
            if (ftype == null || ftype.Length == 0)
            {
                return "";
            }

            // Each character of split acts as a separator on its own.
            char[] c = split.ToCharArray();         
             string[] stringParts = ftype.Split(c);

            // Split always returns at least one element, so index 0 exists even when no separator
            // occurs.
            return stringParts[0];
        }

        public static string[] parseCommaList(string s)
        {
        
            // Returns null rather than an empty array.
            if (s == null || s.Length == 0)
            {
                return null;
            }
            char[] c = {','};         
            string[] stringParts = s.Split(c);
            string [] contentIds = new string[stringParts.Length];
            for(int i=0; i< stringParts.Length; i++)
            {
                // Empty entries are kept. For example, "a, b,,c" gives "a", "b", "" and "c".
                contentIds[i]= stringParts[i].Trim();
            }

            return contentIds;
        }
        #endregion
    }
}
