/*
 * Base of every task tree node, carrying the combine style, AND by default.
 */
namespace DalviLin.Viewers.SimTasks
{
	public abstract class TaskItem
	{
		CombineStyle combineStyle = CombineStyle.AND;

		protected TaskItem()
		{
		}

		public CombineStyle CombineStyle
		{
			get { return combineStyle; }
			set { combineStyle = value; }
		}
	}
}
