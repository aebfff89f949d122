/*
 * Shows one User from the DataContext as "Last, First (Login)" with an export checkbox, plus a
 * combo box for pairing that user with a BbInterop.BBUser. ApplyBBStudents fills the combo box,
 * and SelectedBBUser reads the choice back.
 */
using System.Windows;
using System.Windows.Controls;
using DalviLin.Data;

namespace DraleVo
{
    /// <summary>
    /// Interaction logic for StudentPanel.xaml
    /// </summary>
    public partial class StudentPanel : UserControl
    {
        public StudentPanel()
        {
            InitializeComponent();
        }
        public bool IsChecked
        {
            get { return cbxExport.IsChecked.HasValue && cbxExport.IsChecked.Value; }
            set { cbxExport.IsChecked = value; }
        }
        public BbInterop.BBUser SelectedBBUser
        {
            // Returns null while the "None Selected" placeholder is chosen, because that item is a
            // string and not a BBUser.
            get { return cbStudent.SelectedItem as BbInterop.BBUser; }
        }
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            User u = (User)DataContext;
            lStudent.Text = string.Format("{0}, {1} ({2})", u.LastName, u.FirstName, u.Login);
        }
        public void ApplyBBStudents(BbInterop.BBUser[] bbStudents)
        {
            // Clears and refills the list, so each call replaces earlier entries and resets the
            // selection to the placeholder at index 0.
            User lu = (User)DataContext;
            cbStudent.Items.Clear();
            cbStudent.Items.Add("None Selected");
            cbStudent.SelectedIndex = 0;
            foreach (BbInterop.BBUser bu in bbStudents)
            {
                cbStudent.Items.Add(bu);
                // A BbUserId match always wins, even over an earlier name match. A name match, for
                // example "Doe, Ann" against bu.Name, is only used while the placeholder is still
                // selected.
                if (string.Compare(lu.BbUserId, bu.BBUserId) == 0) cbStudent.SelectedIndex = cbStudent.Items.Count - 1;
                else if (cbStudent.SelectedIndex == 0 && string.Compare(lu.LastName + ", " + lu.FirstName, bu.Name) == 0) cbStudent.SelectedIndex = cbStudent.Items.Count - 1;
            }
        }

    }
}
