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
						return Convert.ToBoolean(envEnum.Value);
				return false;
			}
		}
	}
}
