/*
 * Wraps a radio button and a text region as one editable choice in a question editor, turning the
 * pair into a TextChoiceElement and back. Edits in either child and clicks on the delete image are
 * re-raised from this control, so listeners see only the composite.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for RadioTextRegionCtl.xaml
	/// </summary>
	public partial class RadioTextRegionCtl : UserControl, IQuestionElementEditor
	{
		public RadioTextRegionCtl()
		{
			InitializeComponent();
		}

		public string Title
		{
			get { return TextRegion.Title; }
			set { TextRegion.Title = value; }
		}
		public string GroupName
		{
			get { return ChoiceButton.GroupName; }
			set { ChoiceButton.GroupName = value; }
		}
		public bool Checked
		{
			// An indeterminate (null) IsChecked reads as false.
			get { return ChoiceButton.IsChecked.HasValue && ChoiceButton.IsChecked.Value; }
			set { ChoiceButton.IsChecked = value; }
		}

		#region IQuestionElementEditor Members

		public event EventHandler Edited;
		/// <summary>
		/// Re-raises the radio button's change with this control as sender.
		/// </summary>
		private void RadButtonCtl_Edited(object a, RoutedEventArgs b)
		{
			if (Edited != null) Edited(this, new EventArgs());
		}

		private void tRegion_Edited(object sender, EventArgs e)
		{
			if (Edited != null) Edited(this, new EventArgs());
		}
		/// <summary>
		/// Takes only the text from the region's element, so the region must produce a TextElement
		/// or the cast throws.
		/// </summary>
		public ElementBase GenerateElement()
		{
			TextChoiceElement element = new TextChoiceElement();
			element.Selected = Checked;
			element.Text = ((TextElement)TextRegion.GenerateElement()).Text;
			return element;
		}
		/// <summary>
		/// The element must be a TextChoiceElement; the whole element is also handed to the text
		/// region to load its text.
		/// </summary>
		public void LoadElement(ElementBase element)
		{
			Checked = ((TextChoiceElement)element).Selected;
			TextRegion.LoadElement(element);
		}

		public event EventHandler Delete;
		private void tImageButton_Click(object a, MouseButtonEventArgs b)
		{
			if (Delete != null) Delete(this, new EventArgs());
		}

		#endregion

		#region IQuestionElementEditor Members

		public string Text
		{
			get { return TextRegion.Text; }
			set { TextRegion.Text = value; }
		}

		#endregion
	}
}
