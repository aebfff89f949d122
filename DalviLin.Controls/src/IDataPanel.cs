namespace DalviLin.Controls
{
	/// <summary>
	/// Item panel of a <see cref="CollectionPanel"/> that runs data commands; they are held back
	/// while the scroll bar is dragged.
	/// </summary>
	public interface IDataPanel
	{
		void SuspendCommands();
		void ResumeCommands();
	}
}
