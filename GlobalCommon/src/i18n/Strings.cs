namespace GlobalCommon.i18n.Text
{
	/// <summary>
	/// Message texts shared by the parts.
	/// </summary>
	public class Strings
	{
		private Strings()
		{
		}

		public const string DataCorruptionException = "The data is corrupt.";
	}
}
