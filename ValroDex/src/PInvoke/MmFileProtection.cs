namespace ValroDex.PInvoke
{
	/// <summary>
	/// Page protection of a file mapping (CreateFileMapping).
	/// </summary>
	public enum MmFileProtection : uint
	{
		PageReadWrite = 0x04
	}
}
