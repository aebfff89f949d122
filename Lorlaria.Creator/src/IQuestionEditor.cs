using System.Windows;
using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// The editor of one question type, hosted by QuestionEditorWnd: it edits a copy of the loaded
	/// question and builds a new one from its controls.
	/// </summary>
	public interface IQuestionEditor
	{
		void LoadQuestion(QuestionBase question);
		QuestionBase GenerateQuestion();
		bool Validate();
		UIElement GetOptionsControl();
		bool AllowExhibit { get; }
	}
}
