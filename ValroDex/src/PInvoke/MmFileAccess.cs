using System;

namespace ValroDex.PInvoke
{
	/// <summary>
	/// Access to a view of a file mapping (MapViewOfFile).
	/// </summary>
	[Flags]
	public enum MmFileAccess : uint
	{
		FileMapWrite = 0x0002,
		FileMapRead = 0x0004
	}
}
