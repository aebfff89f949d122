/*
 * Shows and edits the layout and scoring options of a DragDropEditCtl. Every PropertyChanged from
 * the editor refreshes all the controls through UpdateFromEditor, and the control handlers write
 * user changes back into the editor's properties, which then raise PropertyChanged again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace Lorlaria.Creator
{
	public partial class DragDropOptionsCtl : UserControl
	{
		/// <summary>
		/// Stays false while the constructor fills the controls, so the handlers below don't write
		/// those initial values back into the editor.
		/// </summary>
		readonly bool IsReady = false;
		readonly DragDropEditCtl Editor;

		public DragDropOptionsCtl(DragDropEditCtl editCtl)
		{
			InitializeComponent();
			Editor = editCtl;
			Editor.PropertyChanged += (sender, e) =>
			{
				UpdateFromEditor();
			};
			UpdateFromEditor();
			IsReady = true;
		}
		void UpdateFromEditor()
		{
			AllowPartialCheckBox.IsChecked = Editor.AllowPartial;
			AllowItemMultiUseCheckBox.IsChecked = Editor.AllowItemMultiUse;
			DragCountText.Text = Editor.DragRegionCount.ToString();
			DragStackCheckBox.IsChecked = Editor.DragStackHorizontal;
			DropCountText.Text = Editor.DropRegionCount.ToString();
			DropStackCheckBox.IsChecked = Editor.DropStackHorizontal;
			SideBySideCheckBox.IsChecked = Editor.SideBySide;
			// The editor holds a 0 to 1 fraction and the slider shows it times 100, so 0.5 shows
			// as 50; DragZoneSlider_ValueChanged divides by 100 again.
			DragZoneSlider.Value = Editor.DragZoneWidthPercentage * 100;
		}
		void DragCountDownImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The count setters clamp to 1 to 50, so the buttons need no bounds checks here.
			Editor.DragRegionCount--;
		}
		void DragCountUpImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Editor.DragRegionCount++;
		}
		void DropCountDownImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Editor.DropRegionCount--;
		}
		void DropCountUpImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Editor.DropRegionCount++;
		}
		void DragZoneSlider_ValueChanged(object sender, RoutedEventArgs e)
		{
			if (IsReady)
				Editor.DragZoneWidthPercentage = DragZoneSlider.Value / 100;
		}
		void SideBySideCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (IsReady)
				Editor.SideBySide = true;
		}
		void SideBySideCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (IsReady)
				Editor.SideBySide = false;
		}
		void DragStackCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (IsReady)
				Editor.DragStackHorizontal = true;
		}
		void DragStackCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (IsReady)
				Editor.DragStackHorizontal = false;
		}
		void DropStackCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (IsReady)
				Editor.DropStackHorizontal = true;
		}
		void DropStackCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (IsReady)
				Editor.DropStackHorizontal = false;
		}
		void AllowItemMultiUseCheckBox_Changed(object sender, RoutedEventArgs e)
		{
			if (IsReady)
				Editor.AllowItemMultiUse = AllowItemMultiUseCheckBox.IsChecked.HasValue && AllowItemMultiUseCheckBox.IsChecked.Value;
		}
		void AllowPartialCheckBox_Changed(object sender, RoutedEventArgs e)
		{
			if (IsReady)
				Editor.AllowPartial = AllowPartialCheckBox.IsChecked.HasValue && AllowPartialCheckBox.IsChecked.Value;
		}
	}
}
