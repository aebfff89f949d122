using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// The editor of one element of a question: a text, a choice, a blank, a drag item or a drop zone.
	/// </summary>
	public interface IQuestionElementEditor
	{
		void LoadElement(ElementBase element);
		ElementBase GenerateElement();
	}
}
