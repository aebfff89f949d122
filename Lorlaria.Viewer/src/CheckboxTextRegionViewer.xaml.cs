using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Lorlaria.Data;

namespace Lorlaria.Viewer
{
	/// <summary>
	/// One choice of a question with several right answers; the answer reads as RadioTextRegionViewer's.
	/// </summary>
	public partial class CheckboxTextRegionViewer : UserControl, IElementViewer
	{
		public CheckboxTextRegionViewer()
		{
			this.InitializeComponent();
		}

		private bool CorrectAnswerShown;
		public bool ShowCorrectAnswer
		{
			get { return this.CorrectAnswerShown; }
			set
			{
				this.CorrectAnswerShown = value;
				this.UpdateContent();
			}
		}

		private void UpdateContent()
		{
			// While the correct answer is shown the tick follows the element's Selected flag.
			if (this.ShowCorrectAnswer && this.DataContext != null)
				this.ChoiceBox.IsChecked = ((TextChoiceElement)this.DataContext).Selected;
		}

		private void CheckboxTextRegionViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			this.UpdateContent();
		}

		private void text_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.ChoiceBox.IsChecked = this.ChoiceBox.IsChecked != true;
		}

		#region IElementViewer Members

		public string CurrentAnswer
		{
			get { return this.ChoiceBox.IsChecked.HasValue ? (this.ChoiceBox.IsChecked.Value ? "True" : "False") : null; }
			set
			{
				if (value == null)
					this.ChoiceBox.IsChecked = null;
				else
					this.ChoiceBox.IsChecked = (value == "True");
			}
		}

		#endregion
	}
}
