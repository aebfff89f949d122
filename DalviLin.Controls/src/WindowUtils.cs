using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalviLin.Controls
{
	/// <summary>
	/// Helpers for the suite's borderless windows (WindowStyle None): moving them by their caption
	/// row, title images that act as minimize, maximize and close buttons, window state, DPI and
	/// images loaded from the program folder.
	/// </summary>
	public static class WindowUtils
	{
		/// <summary>
		/// Non-client hit-test codes. An element in the caption row tagged with one of them is a
		/// control of its own there, not a place to drag the window from.
		/// </summary>
		public enum NCHit
		{
			HTCLIENT = 1,
			HTCAPTION = 2,
			HTMINBUTTON = 8,
			HTMAXBUTTON = 9,
			HTCLOSE = 20
		}

		/// <summary>
		/// Lets a borderless window be dragged by its top captionHeight pixels; with canMaximize a
		/// double click there maximizes or restores it. A click on one of the images minimizes,
		/// maximizes (or restores) or closes the window. Any image may be null.
		/// </summary>
		public static void FixBorderlessWindow(Window window, int captionHeight = 28, bool canMaximize = false, Image image_minimize = null, Image image_maximize = null, Image image_close = null)
		{
			SetButton(image_minimize, () => SetWindowState(window, WindowState.Minimized));
			SetButton(image_maximize, () => ToggleMaximized(window));
			SetButton(image_close, window.Close);
			window.MouseLeftButtonDown += (sender, e) =>
			{
				if (e.GetPosition(window).Y >= captionHeight || IsTagged(e.OriginalSource as DependencyObject))
					return;
				if (e.ClickCount == 2)
				{
					if (canMaximize)
						ToggleMaximized(window);
				}
				else
					window.DragMove();
			};
		}

		private static void SetButton(Image image, Action action)
		{
			if (image == null)
				return;
			image.Cursor = Cursors.Hand;
			image.MouseLeftButtonDown += (sender, e) =>
			{
				// Handled here, so the window does not start a drag from the same press.
				e.Handled = true;
				action();
			};
		}

		private static void ToggleMaximized(Window window)
		{
			SetWindowState(window, GetWindowState(window) == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
		}

		private static bool IsTagged(DependencyObject element)
		{
			for (; element != null && !(element is Window); element = (element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element)))
				if (element is FrameworkElement && ((FrameworkElement)element).Tag is NCHit)
					return true;
			return false;
		}

		/// <summary>
		/// Dots per inch of the screen, 96 at 100%.
		/// </summary>
		public static int GetDPI()
		{
			using (System.Drawing.Graphics screen = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
				return (int)screen.DpiX;
		}

		public static WindowState GetWindowState(Window window)
		{
			return window.WindowState;
		}

		public static void SetWindowState(Window window, WindowState state)
		{
			window.WindowState = state;
		}

		/// <summary>
		/// Shows an image file given relative to the program folder; a missing file leaves the
		/// image as it is.
		/// </summary>
		public static void LoadImage(Image image, string path)
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
			if (File.Exists(file))
				image.Source = new BitmapImage(new Uri(file));
		}
	}
}
