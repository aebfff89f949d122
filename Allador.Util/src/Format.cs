/*
 * Turns a count of seconds into spelled-out English text with plurals, a long form with hours and
 * minutes and a short form in minutes only.
 */
using System;

namespace Allador.Util
{
	public static class Format
	{
		//convert seconds into spelled out readable form..e.g. 20 minutes 17 seconds
		public static string SecondsToTimeString(int seconds)
		{
			string behind = string.Empty;
			//determine hours
			int hours = seconds / 3600;
			seconds = seconds - (hours * 3600);
			int minutes = seconds / 60;
			seconds = seconds - (minutes * 60);

			if ( hours > 0 )
				behind += String.Format("{0} hour{1} ", hours, hours == 1 ? "" : "s");
			if ( minutes > 0 )
				behind += String.Format("{0} minute{1} ", minutes, minutes == 1 ? "" : "s");
			// Seconds are dropped once there is an hour: 3725 gives "1 hour 2 minutes"; zero gives
			// an empty string.
			if ( hours == 0 && seconds > 0 )
				behind += String.Format("{0} second{1} ", seconds, seconds == 1 ? "" : "s");

			return behind.Trim();
		}

		public static string SecondsToShortTimeString(int seconds)
		{
			string behind = string.Empty;
			int minutes = seconds / 60;
			seconds = seconds - (minutes * 60);

			if ( minutes > 0 )
				behind += String.Format("{0} min{1} ", minutes, minutes == 1 ? "" : "s");
			// Seconds show only under a minute: 125 gives "2 mins", 45 gives "45 secs".
			if ( minutes == 0 && seconds > 0 )
				behind += String.Format("{0} sec{1} ", seconds, seconds == 1 ? "" : "s");

			return behind.Trim();
		}
	}
}
