namespace Allador.Util
{
	public static class FieldUtil
	{
		/// <summary>
		/// Date and time as the user's culture writes them, short form.
		/// </summary>
		public const string UserDateTimeFormat = "g";
	}
}
