/*
 * Static text helpers: reversible escaping of chosen characters, name=value splitting, CSV and
 * command-line tokenising with regular expressions, CSV building, joining and reversing, and a
 * SHA-256 password digest. CsvHeader and CsvLine rely on ConvertCSVToStringArray to split each
 * row. EscapeCharsInString and UnEscapeCharsInString form a pair that share the hex format from
 * GetHexEscape.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using System.IO;
using System.Security.Cryptography;

namespace GlobalCommon.Text
{
    public class StringUtils
    {
        private StringUtils() { }

        #region Character Escaping 

        /// <summary>
        /// Doubles each existing escape char first, then replaces each listed char with its hex
        /// escape. Example, with '%' escaping ',': "a,b%" becomes "a,b%%" and then "a%2cb%%".
        /// Doubling first keeps the escape chars added by the hex step from being doubled.
        /// </summary>
        public static string EscapeCharsInString(string s, char escapeChar, params char[] charsToEscape)
        {
            string retVal;
            string escapeString = escapeChar.ToString();
            retVal = s.Replace(escapeString, escapeString + escapeString);
            
            foreach (char c in charsToEscape)
                retVal = retVal.Replace(c.ToString(), GetHexEscape(escapeChar, c));

            return retVal;
        }

        /// <summary>
        /// Reverses EscapeCharsInString in a single left-to-right pass, so "a%2cb%%" becomes "a,b%"
        /// again.
        /// </summary>
        public static string UnEscapeCharsInString(string s, char escapeChar, params char[] charsToUnEscape)
        {
            string retVal;
            string escapeString = escapeChar.ToString();
            retVal = s;

            // Doubled escape chars and hex escapes are read together in a single left-to-right pass.
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < retVal.Length)
            {
                // A doubled escape char is checked before any hex escape, so "%%2c" yields "%2c",
                // not "%,".
                if (retVal[i] == escapeChar && i + 1 < retVal.Length && retVal[i + 1] == escapeChar)
                {
                    sb.Append(escapeChar);
                    i += 2;
                    continue;
                }
                bool matched = false;
                if (retVal[i] == escapeChar)
                {
                    foreach (char c in charsToUnEscape)
                    {
                        string hex = GetHexEscape(escapeChar, c);
                        // The first listed char whose escape text appears at this position wins;
                        // an unmatched escape char is copied as it is.
                        if (i + hex.Length <= retVal.Length && retVal.Substring(i, hex.Length) == hex)
                        {
                            sb.Append(c);
                            i += hex.Length;
                            matched = true;
                            break;
                        }
                    }
                }
                if (!matched)
                {
                    sb.Append(retVal[i]);
                    i++;
                }
            }
            retVal = sb.ToString();
            

            return retVal;
        }

        /// <summary>
        /// Splits on every '='. name is the trimmed first piece, and value is the untrimmed second
        /// piece, so "a = b=c" gives "a" and " b". A missing '=' gives an empty value.
        /// </summary>
        public static void SplitNameValue(string nameValue, out string name, out string value)
        {
            string[] res = nameValue.Split(new char[] { '=' });

            if (res.Length > 0)
                name = res[0].Trim();
            else
                name = "";

            if (res.Length > 1)
                value = res[1];
            else
                value = "";

        }
        /// <summary>
        /// Escape char followed by the char's code in lowercase hex with no padding, e.g. ',' (44)
        /// gives "2c".
        /// </summary>
        private static string GetHexEscape(char escapeChar, char c)
        {
            string value = escapeChar.ToString();
            value += Convert.ToString(c, 16);
            return value;
        }
        #endregion

        /// <summary>
        /// Each byte becomes the char with the same code from 0 to 255; no multi-byte text decoding
        /// is done.
        /// </summary>
        public static string ConvertByteArrayToString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
                sb.Append((char)b);
            return sb.ToString();
        }

        /// <summary>
        /// A value is either a run of characters without commas or quotes, or the text inside a
        /// pair of quotes; each match is trimmed. Example: a,"b,c",,d gives a, b,c, an empty value,
        /// and d.
        /// </summary>
        public static string[] ConvertCSVToStringArray(string csv)
        {
            Regex exp = new Regex("(?<value>[^,\x22]+)|\x22(?<value>[^\x22]*)\x22");
            // Turning ",," into an empty quoted field lets the regex yield an empty value, because
            // an empty unquoted run never matches.
            MatchCollection matches = exp.Matches(csv.Replace(",,", ",\"\","));
            string[] values = new string[matches.Count];
            for (int i = 0; i < matches.Count; i++)
                values[i] = matches[i].Groups["value"].Value.Trim();
            return values;
        }

        /// <summary>
        /// Wraps each element's ToString in quotes unless it already begins with one, then joins
        /// the results with commas. For example, (1, "a") gives "1","a". TrimEnd removes the final
        /// comma.
        /// </summary>
        public static string ConvertArrayToCSV(params object[] elements)
        {
            string csv = string.Empty;
            foreach (object o in elements)
            {
                string s = o.ToString();
                if (!s.StartsWith("\""))
                    s = "\"" + s + "\"";
                csv += s + ",";
            }
            csv = csv.TrimEnd(new char[] { ',', ' ' });
            return csv;
        }

        /// <summary>
        /// Splits on spaces, except inside quotes, with no trimming: run "my file" -x gives run, my
        /// file and -x.
        /// </summary>
        public static string[] ConvertCommandLineArgsToStringArray(string args)
        {
            Regex exp = new Regex("(?<value>[^\x20\x22]+)|\x22(?<value>[^\x22]*)\x22");
            MatchCollection matches = exp.Matches(args);
            string[] values = new string[matches.Count];
            for (int i = 0; i < matches.Count; i++)
                values[i] = matches[i].Groups["value"].Value;
            return values;
        }

        public static string ReverseString(string s)
        {
            char[] chars = s.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>
        /// Joins each element's ToString with separator between them; an empty array gives an empty
        /// string.
        /// </summary>
        public static string Join<T>(string separator, T[] value)
        {
            string retVal = string.Empty;
            for (int idx = 0; idx < value.Length; idx++)
            {
                retVal += value[idx].ToString();
                if (idx < value.Length - 1)
                    retVal += separator;
            }
            return retVal;
        }

        /// <summary>
        /// generate a unique string for this password
        /// This can be used on the client to generate the password string to send to the server
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string GeneratePasswordHashString(string password)
        {
            string str = password;
            using (MemoryStream ms = new MemoryStream())
            {
                // StreamWriter created this way encodes as UTF-8 without a byte order mark, so the
                // hash covers the password's UTF-8 bytes.
                using (StreamWriter writer = new StreamWriter(ms))
                {
                    writer.Write(str);
                    // Flushing pushes the encoded bytes into the stream, and rewinding lets
                    // ComputeHash read them from the start. Without both steps the hash would
                    // cover no input.
                    writer.Flush();
                    ms.Position = 0;

                    SHA256Managed cSHA = new SHA256Managed();
                    cSHA.Initialize();
                    byte[] hashedStringBytes = cSHA.ComputeHash(ms);
                    // The result is "HV" and a CRLF, then the 44-character Base64 form of the
                    // 32-byte digest.
                    return "HV\r\n" + Convert.ToBase64String(hashedStringBytes);
                }
            }

        }
	}

    
}
