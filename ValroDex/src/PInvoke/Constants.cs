namespace ValroDex.PInvoke
{
	/// <summary>
	/// Microsoft Windows access rights.
	/// </summary>
	public class Constants
	{
		private Constants()
		{
		}

		public const uint PROCESS_DUP_HANDLE = 0x0040;
	}
}
