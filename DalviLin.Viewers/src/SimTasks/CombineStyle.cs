namespace DalviLin.Viewers.SimTasks
{
	/// <summary>
	/// How an item's result joins those before it in its task or group; read by name from the
	/// resource XML.
	/// </summary>
	public enum CombineStyle
	{
		AND,
		OR
	}
}
