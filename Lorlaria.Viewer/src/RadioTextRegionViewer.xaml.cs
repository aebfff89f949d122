/*
 * Shows one text choice as a radio button that joins a group through GroupName, and clicking the
 * text also selects it. While ShowCorrectAnswer is on, the check state is copied from the bound
 * TextChoiceElement's Selected flag whenever the mode or the data context changes. The answer is
 * stored as "True", "False" or null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Lorlaria.Data;

namespace Lorlaria.Viewer
{
	/// <summary>
	/// Interaction logic for RadioTextRegionViewer.xaml
	/// </summary>
	public partial class RadioTextRegionViewer : UserControl, IElementViewer
	{
		public RadioTextRegionViewer()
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
			// Nothing happens until correct-answer mode is on and a context is bound; the cast
			// throws if the context is not a TextChoiceElement.
			if (this.ShowCorrectAnswer && this.DataContext != null)
				this.ChoiceButton.IsChecked = ((TextChoiceElement)this.DataContext).Selected;
		}

		private void RadioTextRegionViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			this.UpdateContent();
		}

		private void text_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.ChoiceButton.IsChecked = true;
		}

		#region IElementViewer Members

		public string GroupName
		{
			get { return this.ChoiceButton.GroupName; }
			set { this.ChoiceButton.GroupName = value; }
		}

		public string CurrentAnswer
		{
			// An indeterminate (null) check state maps to a null answer, and the setter maps null
			// back; any string other than "True" unchecks.
			get { return this.ChoiceButton.IsChecked.HasValue ? (this.ChoiceButton.IsChecked.Value ? "True" : "False") : null; }
			set
			{
				if (value == null)
					this.ChoiceButton.IsChecked = null;
				else
					this.ChoiceButton.IsChecked = (value == "True");
			}
		}

		#endregion
	}
}
