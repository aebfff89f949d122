/*
 * Shows one license's titles and activated users in a borderless dialog. The constructor puts the
 * license in DataContext, and the DataContextChanged handler reads it back to add one text block
 * per title and a CollectionPanel of UserPanel items built from the activated users. Close returns
 * false as the dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;

namespace ObviRix.ManagementConsole
{
    public partial class ActivatedUsers : Window
    {
        public ActivatedUsers(License license)
        {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, ms_Corner_Image);
            // Set after InitializeComponent, so the named panels that the DataContextChanged
            // handler fills already exist.
            DataContext = license;
        }

        private void ms_Title_Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast gives null for anything that is not a License, and the loop then
            // dereferences it, so DataContext must hold a License here.
            License license = DataContext as License;
            foreach (Product product in license.Titles)
            {
                TextBlock
                    titleBlock = new TextBlock();

                titleBlock.Text = product.DisplayTitle;
                titleBlock.Margin = new Thickness(0, 0, 0, 0);
                // NaN width and height leave the block to size itself to its text.
                titleBlock.Width = Double.NaN;
                titleBlock.Height = Double.NaN;
                titleBlock.Foreground = (Brush)Resources["C_0001"];
                ms_Title_Titles.Children.Add(titleBlock);
            }
            ms_Title_UserHolder.Child = new CollectionPanel(license.ActivatedUsers, typeof(UserPanel));
        }

        private void ms_Close_Click(Object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and reports false to the
            // caller.
            DialogResult = false;
        }
    }
}
