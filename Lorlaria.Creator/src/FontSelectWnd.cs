/*
 * A dialog that lists installed font families, each shown in its own typeface. The caller presets
 * and reads back the chosen name through Font. OK or a double-click on the list accepts the dialog
 * and Cancel rejects it, by setting DialogResult.
 */
using System;
using System.Drawing.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DalviLin.Controls;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for FontSelectWnd.xaml
	/// </summary>
	public partial class FontSelectWnd : Window
	{
		public FontSelectWnd()
		{
			this.InitializeComponent();

			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, TitleIcon);
			
			this.InitFonts();

		}

		void InitFonts()
		{
			// The list is filled only once, with TextBlocks whose Text is the family name, which
			// the Font property relies on.
			if (FontList.Items.Count == 0)
			{
				var installedFonts = new InstalledFontCollection();
				foreach (var family in installedFonts.Families)
				{
					var txt = new TextBlock();
					txt.Text = family.Name;
					txt.FontFamily = new FontFamily(family.Name);
					FontList.Items.Add(txt);
				}
			}
		}

		public string Font
		{
			get
			{
				if (FontList.SelectedItem != null)
					return (FontList.SelectedItem as TextBlock).Text;
				else
					return null;
			}
			set
			{
				// Cleared first so that a null or unmatched name leaves nothing selected; matching
				// ignores case and stops at the first hit.
				FontList.SelectedItem = null;
				if (value != null)
					foreach (TextBlock tb in FontList.Items)
					{
						if (String.Compare(tb.Text, value, true) == 0)
						{
							FontList.SelectedItem = tb;
							FontList.ScrollIntoView(tb);
							break;
						}
					}
			}
		}

		private void okBut_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void cancelBut_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void fontsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			this.DialogResult = true;
		}

	}
}
