/*
 * A dialog that edits a raw HTML string in a text box, exposed through HTML, and closes with OK or
 * Cancel by setting DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalviLin.Controls;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for HtmlEditWnd.xaml
	/// </summary>
	public partial class HtmlEditWnd : Window
	{
		public HtmlEditWnd()
		{
			this.InitializeComponent();

			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, TitleIcon);
		}

		public string HTML
		{
			get { return HtmlTextBox.Text; }
			set { HtmlTextBox.Text = value; }
		}

		private void okBut_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void cancelBut_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

	}
}
