namespace Lorlaria.Creator
{
	/// <summary>
	/// The caption of the creator's message boxes.
	/// </summary>
	internal static class Dialog
	{
		internal const string Caption = "Exam Creator";
	}
}
