using System.Collections.Generic;
using System.IO;

namespace Allador.Util
{
	/// <summary>
	/// The network drives this machine has connected; a network content source names one of them
	/// and a path under it.
	/// </summary>
	public static class Networks
	{
		public static IEnumerable<string> AvailableNetworks
		{
			get
			{
				foreach (DriveInfo drive in DriveInfo.GetDrives())
					if (drive.DriveType == DriveType.Network)
						yield return drive.Name;
			}
		}
	}
}
