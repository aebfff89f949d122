namespace DalviLin.Viewers.SimTasks
{
	/// <summary>
	/// How an eval item compares the captured setting with its value; read by name from the
	/// resource XML.
	/// </summary>
	public enum EvalItemStyle
	{
		ValueMatch
	}
}
