namespace DalviLin.Viewers.SimTasks
{
	/// <summary>
	/// A sim resource graded by its tasks, in the order their response codes are written.
	/// </summary>
	public interface ITasksResource
	{
		Task[] Tasks
		{
			get;
		}
	}
}
