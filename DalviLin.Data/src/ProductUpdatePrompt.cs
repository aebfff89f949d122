using System.Windows;
using System.Windows.Controls;

using DalviLin.Runtime;

namespace DalviLin.Data
{
	/// <summary>
	/// Tells the user that a downloaded update is ready; restarting the client installs it.
	/// </summary>
	public class ProductUpdatePrompt : Window
	{
		public ProductUpdatePrompt()
		{
			Title = "Update ready";
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			Owner = ClientUI.MainWindow;
			// With no main window to own the prompt, it is centred on the screen instead.
			WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
			Button ok = new Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
			ok.Click += delegate { Close(); };
			StackPanel panel = new StackPanel();
			panel.Children.Add(new TextBlock { Text = "A new version has been downloaded. Restart the program to install it.", Margin = new Thickness(10) });
			panel.Children.Add(ok);
			Content = panel;
			// Shown modeless from the constructor, so creating the prompt is enough and the caller
			// does not wait for it.
			Show();
		}
	}
}
