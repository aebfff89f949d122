/*
 * Dialog for choosing which drag element a drop target accepts, and for editing the target's label
 * and group. The constructor adds one radio button per candidate element and checks the one
 * matching the drop target's current correct element. It then appends an extra radio button that
 * is checked when no candidate matched. After the dialog closes, the caller reads SelectedElement,
 * Label and Group; the buttons only set DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for DropEditWnd.xaml
	/// </summary>
	public partial class DropEditWnd : Window
	{
		/// <summary>
		/// The extra choice for "no element". It holds a placeholder DragElement as its data, which
		/// SelectedElement skips so that choosing it gives null.
		/// </summary>
		internal readonly RadioButton noneRadio;

		public DropEditWnd(DropElement dropElement, IEnumerable<DragElement> elements)
		{
			InitializeComponent();
			DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 19, false, null, null, dragImage);
			RadioButton button;
			// Stays false when no candidate matches CorrectElement, so the extra radio button is
			// checked instead.
			bool ok = false;
			foreach (var e in elements)
			{
				button = new RadioButton();
				button.Content = new Viewer.DragRegionViewer();
				button.DataContext = e;
				button.Margin = new Thickness(5, 0, 0, 0);
				if (e == dropElement.CorrectElement) { button.IsChecked = true; ok = true; }
				elementPanel.Children.Add(button);
			}
			noneRadio = new RadioButton();
			noneRadio.Content = new Viewer.DragRegionViewer();
			noneRadio.DataContext = new DragElement() { Text = "无" };
			noneRadio.Margin = new Thickness(5, 0, 0, 0);
			noneRadio.IsChecked = !ok;
			elementPanel.Children.Add(noneRadio);
			labelBox.Text = dropElement.Label;
			groupBox.Text = dropElement.Group;
		}

		public DragElement SelectedElement
		{
			get
			{
				// Returns the data of the first checked button, or null when only the extra button
				// is checked. The cast assumes the panel holds only the radio buttons added by the
				// constructor.
				foreach (RadioButton element in elementPanel.Children)
				{
					if (element == noneRadio) continue;
					if (element.IsChecked.HasValue && element.IsChecked.Value) return (DragElement)element.DataContext;
				}
				return null;
			}
		}

		public string Label
		{
			get { return labelBox.Text; }
		}

		public string Group
		{
			get { return groupBox.Text; }
		}

		private void _img_close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Setting DialogResult on a window opened with ShowDialog also closes it.
			this.DialogResult = false;
		}

		private void _wnd_drop_Edit_Activated(object sender, EventArgs e)
		{
			labelBox.Focus();
		}

		private void _btn_Ok_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void _btn_cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
