/*
 * A dialog window that cannot be closed by the user: its Closing handler cancels every close
 * attempt until a caller sets CanClose to true.
 */
using System.Windows;
using System.Windows.Controls;
using DalviLin.Controls;

namespace DalviLin.Viewers
{
	/// <summary>
	/// Interaction logic for FirstUseWindow.xaml
	/// </summary>
	public partial class FirstUseWindow : Window
	{
		public FirstUseWindow()
		{
			this.InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 28, true, null, null, null);
		}

		private bool canClose = false;
		
		public bool CanClose
		{
			get { return canClose; }
			set { canClose = value; }
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = !this.CanClose;
		}
	}
}
