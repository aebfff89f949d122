using DalviLin.Runtime;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Activity that opens the exam creator at its exam selector; the parameter is ignored.
	/// </summary>
	class DisplayExamCreator : IActivity
	{
		public void Execute(object startupParameter)
		{
			ClientUI.SetContentControl(typeof(ExamSelector));
		}
	}
}
