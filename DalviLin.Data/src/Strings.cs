namespace DalviLin.Data
{
	/// <summary>
	/// Quoting for text put straight into SQL literals.
	/// </summary>
	internal static class Strings
	{
		internal const string ApostropheString = "'";
		internal const string EscapedApostropheString = "''";
	}
}
