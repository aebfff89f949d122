namespace DalviLin.Legacy.TreeData
{
	/// <summary>
	/// The generator's texts are hidden strings; they are looked up in the shared table T.
	/// </summary>
	internal class StringTable
	{
		internal static string GetString(int index)
		{
			return T.U(index);
		}
	}
}
