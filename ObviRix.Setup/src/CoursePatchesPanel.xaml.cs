/*
 * A panel bound to a product that gathers its pending patches. AddPatch appends each patch's
 * trimmed description, separated by string 54, and reveals the install button. Clicking it raises
 * InstallClick, and the owner can then read the collected Patches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows;

namespace ObviRix.Setup
{
    /// <summary>
    /// Interaction logic for CoursePatchesPanel.xaml
    /// </summary>
	public partial class CoursePatchesPanel : UserControl
    {
        private readonly List<Patch> PatchList = new List<Patch>();

        public CoursePatchesPanel(DalviLin.Data.Product product)
        {
            this.InitializeComponent();

            this.DataContext = product;
        }

        /// <summary>
        /// The first patch replaces the description text and later patches append to it; the list
        /// keeps patches in the order they were added.
        /// </summary>
        public void AddPatch(Patch patch)
        {
            if (PatchList.Count == 0)
                DescriptionBox.Text = patch.Description.Trim();
            else
                DescriptionBox.Text += StringTable.GetString(54) + patch.Description.Trim();

            PatchList.Add(patch);
            InstallButton.Visibility = Visibility.Visible;
        }

        public List<Patch> Patches
        {
            get { return PatchList; }
        }

        public event EventHandler InstallClick;

        private void Button_Install_Click(object sender, RoutedEventArgs e)
        {
            if (InstallClick != null)
                InstallClick(this, new EventArgs());
        }
    }
}
