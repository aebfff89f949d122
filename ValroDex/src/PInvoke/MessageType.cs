namespace ValroDex.PInvoke
{
	/// <summary>
	/// Microsoft Windows message identifiers.
	/// </summary>
	public enum MessageType
	{
		WM_NOTIFY = 0x004E
	}
}
