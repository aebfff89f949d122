/*
 * Shows three settings of a fill-in-the-blank editor (the allow-partial flag, the answer count and
 * the maximum answer length) and writes user changes back to it. The editor's PropertyChanged
 * refreshes every field, and each control handler writes its value back, so changes flow both
 * ways.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for FillInBlankOptionsCtl.xaml
	/// </summary>
	public partial class FillInBlankOptionsCtl : UserControl
	{
		readonly FillInBlankEditCtl Editor;
		public FillInBlankOptionsCtl(FillInBlankEditCtl editCtl)
		{
			this.InitializeComponent();
			
			this.Editor = editCtl;
			this.Editor.PropertyChanged += (sender, e) => this.UpdateFields();
			
			this.UpdateFields();
			
			// Set last so that the Checked handler ignores the IsChecked value that UpdateFields
			// assigns during construction.
			isInitialized = true;
		}

		void UpdateFields()
		{
			AllowPartialCheckBox.IsChecked = Editor.AllowPartial;
			AnswerCountText.Text = Editor.AnswerCount.ToString();
			MaxLengthUpDown.Value = Editor.MaxAnswerLength;
		}

		void blankCountMinus_Click(object sender, MouseButtonEventArgs e)
		{
			Editor.AnswerCount--;
		}

		void blankCountPlus_Click(object sender, MouseButtonEventArgs e)
		{
			Editor.AnswerCount++;
		}

		private void val_ValueChanged(object sender, RoutedEventArgs e)
		{
			// Editor is still null if the spinner raises ValueChanged while InitializeComponent
			// runs.
			if (this.Editor != null)
				Editor.MaxAnswerLength = this.MaxLengthUpDown.Value;
		}

		bool isInitialized;
		void chk_Checked(object sender, RoutedEventArgs e)
		{
			if (isInitialized)
				Editor.AllowPartial = AllowPartialCheckBox.IsChecked.HasValue && AllowPartialCheckBox.IsChecked.Value;
		}
	}
}
