using System;
using System.Text;

namespace GlobalCommon.Text
{
	#region Public Class ROT13
	public class ROT13
	{
		
		/// <summary>
		/// Static method which encodes the string variable given.
		/// </summary>
		/// <param name="text">String to be encoded</param>
		/// <returns>Returns the encoded string if all goes well.</returns>
		public static string Encode(string text)
		{
			StringBuilder sb = new StringBuilder();
			CharEnumerator enumChar = text.GetEnumerator();
			while (enumChar.MoveNext())
			{
				// Only the case test uses the uppercased char. The shift applies to the original
				// char, so case is kept, e.g. 'a' to 'n' and 'N' to 'A'.
				char c = Char.ToUpper(enumChar.Current);
				if (c >= 'A' && c <= 'M')
					sb.Append(Convert.ToChar(Convert.ToUInt16(enumChar.Current) + 13));
				else if (c >= 'N' && c <= 'Z')
					sb.Append(Convert.ToChar(Convert.ToUInt16(enumChar.Current) - 13));
				else
					sb.Append(enumChar.Current);
			}
			// Letters outside A–Z, digits and symbols pass through unchanged, so encoding twice
			// gives back the input.
			return sb.ToString();
		}
	}
	#endregion
}
