/*
 * Reports whether debugging is on by scanning the environment for a variable named debug in any
 * letter case and reading its value.
 */
using System;
using System.Collections;

namespace Allador.Util
{
	public static class Debug
	{
		public static bool IsEnabled
		{
			get
			{
				IDictionaryEnumerator envEnum = Environment.GetEnvironmentVariables().GetEnumerator();
				while ( envEnum.MoveNext() )
					if ( String.Compare(envEnum.Key.ToString(), "debug", true) == 0 )
						return ParseFlag(envEnum.Value);
				return false;
			}
		}

		private static bool ParseFlag(object value)
		{
			string text = Convert.ToString(value).Trim();
			bool flag;
			if ( bool.TryParse(text, out flag) )
				return flag;
			// Besides true/false, only "1" or "yes" turn it on; empty or any other text means off.
			return text == "1" || String.Compare(text, "yes", true) == 0;
		}
	}
}
