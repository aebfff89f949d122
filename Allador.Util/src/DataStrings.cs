using System;

namespace Allador.Util
{
	public static class DataStrings
	{
		#region String Creation Utilities

		/// <summary>
		/// Units step by 1024, so 1536 bytes gives "1.50kb".
		/// </summary>
		public static string GetDataSizeString(long byteCount)
		{
			if ( byteCount < 1024 )  //Less than 1K
				return byteCount + "b";
			if ( byteCount < 1048576 ) //Less than 1MB
				return String.Format("{0:.00}kb", Convert.ToDouble(byteCount) / 1024f);
			if ( byteCount < 1073741824 ) //Less than 1GB
				return String.Format("{0:.00}mb", Convert.ToDouble(byteCount) / 1048576f);
			else
				return String.Format("{0:.00}gb", Convert.ToDouble(byteCount) / 1073741824f); //Lovely, a gig
		}

		/// <summary>
		/// Zero parts are left out, so a span under one second, or a negative span, gives an empty
		/// string.
		/// </summary>
		public static string GetTimeSpanString(TimeSpan ts)
		{
			return ((ts.Days > 0 ? ts.Days + String.Format(" Day{0}, ", ts.Days == 1 ? "" : "s") : "") +
				(ts.Hours > 0 ? ts.Hours + String.Format(" Hour{0}, ", ts.Hours == 1 ? "" : "s") : "") +
				(ts.Minutes > 0 ? ts.Minutes + String.Format(" Min{0}, ", ts.Minutes == 1 ? "" : "s") : "") +
				(ts.Seconds > 0 ? ts.Seconds + String.Format(" Sec{0}", ts.Seconds == 1 ? "" : "s") : "")).Trim();
		}

		public static string GetTimeSpanShortString(TimeSpan ts)
		{
			// Days are folded into the hour field so it never wraps, so 1 day, 2 hours, 3 minutes
			// and 4 seconds gives "26:03:04".
			int hours = ts.Hours + (ts.Days * 24);
			return String.Format("{0}:{1:00}:{2:00}", hours, ts.Minutes, ts.Seconds);
		}
		#endregion

		#region Email Validation

		public static bool IsValidEmail(string email)
		{
			try
			{
				if (String.IsNullOrEmpty(email))
					return false;

				int at = email.IndexOf('@');
				return
					at >= 1 &&
					email.Substring(at + 1).IndexOf(".") >= 1 &&
					email.Substring(at + 1).IndexOf(".") < email.Substring(at + 1).Length - 1;
			}
			catch { return false; }
		}
		#endregion

		//Checks to see if the availableVersion is greater than the localVersion
		public static bool ClientVersionUpdateNeeded(string localVersion, string availVersion)
		{
			// Parts compare as integers, so "1.10" is newer than "1.9", and a non-numeric part
			// throws from Convert.ToInt32. Extra zero parts are ignored, so "1.0.0" against "1.0"
			// gives false.
			string[] availableParts = availVersion.Split('.');
			string[] localParts = localVersion.Split('.');

			//Fundamentally loop with what is available, as it should be greater than what's local
			for ( int i = 0; i < availableParts.Length; i++ )
			{
				//If the localParts also has this element
				if ( localParts.Length > i )
				{
					if ( Convert.ToInt32(availableParts[i]) < Convert.ToInt32(localParts[i]) )
						break;//Local version is greater than available version, break and return false
					else if ( Convert.ToInt32(availableParts[i]) > Convert.ToInt32(localParts[i]) )
						return true; //available version is greater than local version, return true
				}
				else if ( Convert.ToInt32(availableParts[i]) > 0 )
					return true; //available version has an extra non-zero part, return true
			}

			return false;
		}
	}
}
