/*
 * Presents text with an optional icon as a clickable link. The mouse handlers underline the text
 * while it is hovered. Depending on ActivateOnMouseDown, they raise Click either on a left-button
 * press or on the release that follows a press. The properties pass text, colour and image through
 * to named child elements, resize the icon, and move it to either end of the content panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DalviLin.Controls
{
	/// <summary>
	/// Interaction logic for LinkLabel.xaml
	/// </summary>
	public partial class LinkLabel : UserControl
	{
		#region Constructors

		public LinkLabel()
		{
			InitializeComponent();
		}

		#endregion

		#region Control Events

		private void LinkLabel_MouseEnter(object sender, MouseEventArgs e)
		{
			// LinkLabel_MouseLeave undoes this by setting the decorations to null.
			labelText.TextDecorations = TextDecorations.Underline;
		}
		private void LinkLabel_MouseLeave(object sender, MouseEventArgs e)
		{
			labelText.TextDecorations = null;
		}

		private bool activateOnMouseDownFlag;
		private bool clickPending;

		public bool ActivateOnMouseDown
		{
			get { return activateOnMouseDownFlag; }
			set { activateOnMouseDownFlag = value; }
		}

		private void LinkLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// In immediate mode, Click fires here and no pending flag is set, so the later release
			// raises nothing. In deferred mode, only the flag is set, and
			// LinkLabel_MouseLeftButtonUp raises Click.
			if (ActivateOnMouseDown)
			{
				if (Click != null)
					Click(this, new EventArgs());
			}
			else
				clickPending = true;
		}
		private void LinkLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (clickPending && Click != null)
				Click(this, new EventArgs());
			// The flag is cleared after every release, so one press yields at most one Click.
			clickPending = false;
		}

		public bool _largeLink;

		#endregion

		#region Public Properties

		public string Text
		{
			get { return labelText.Text; }
			set { labelText.Text = value; }
		}

		public event EventHandler Click;

		public Brush TextColor
		{
			get { return labelText.Foreground; }
			set { labelText.Foreground = value; }
		}
		public ImageSource ImageSource
		{
			get { return labelIcon.Source; }
			set {
				labelIcon.Source = value;
				// A null image collapses the icon so that it takes no layout space.
				labelIcon.Visibility = (value != null) ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public bool LargeLink
		{
			get { return _largeLink; }
			set
			{
				_largeLink = value;
				// The icon is 24 by 24 when large and 16 by 16 otherwise. The size changes only
				// when this property is set.
				if (_largeLink)
				{
					labelIcon.Width = 24;
					labelIcon.Height = 24;
				}
				else
				{
					labelIcon.Width = 16;
					labelIcon.Height = 16;
				}
			}
		}
		public bool ImageOnRight
		{
			// Returns true when the panel's second child is an Image, which is where the icon sits
			// after being appended behind the text.
			get { return (contentPanel.Children[1] is Image); }
			set {
				// Removing the icon first stops it from being added twice. The 5-unit margin
				// always faces the text, on whichever side the icon ends up.
				contentPanel.Children.Remove(labelIcon);
				if (value)
				{
					contentPanel.Children.Add(labelIcon);
					labelIcon.Margin = new Thickness(5, 0, 0, 0);
				}
				else
				{
					contentPanel.Children.Insert(0, labelIcon);
					labelIcon.Margin = new Thickness(0, 0, 5, 0);
				}
			}
		}

		#endregion
	}
}
