/*
 * A dialog collects criteria for removing students from one school and passes them to
 * RemoveStudentsConfirmationWind. The constructor sets the default cutoffs, shows the school name
 * and starts a label animation. onConfirmation requires at least one of four options to be ticked.
 * It turns each ticked option into a nullable date or a flag, and closes with success only if the
 * confirmation dialog returns true.
 */
using System;
using System.Windows;
using DalviLin.Controls;
using DalviLin.Data;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for RemoveStudents.xaml
    /// </summary>
    public partial class RemoveStudents
    {
        readonly School m_S;

        public RemoveStudents(School school)
        {
            m_S = school;
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, m_Logo);

            // Defaults are relative to today: a creation cutoff one year back and both last-access
            // cutoffs six months back.
            m_CreatedBefore.SelectedDate = DateTime.Today.AddYears(-1);
            m_LastAccessedBefore.SelectedDate = DateTime.Today.AddMonths(-6);
            m_LastAccessedBefore2.SelectedDate = DateTime.Today.AddMonths(-6);
            
            m_Etablissement.Text = Properties.Resources.Etablissement + m_S.Name;
            ((System.Windows.Media.Animation.Storyboard)this.Resources[Common.AssemblyResource.RESOURCEPREFIX + ".LabelAppear"]).Begin(this);
     }

        private void onConfirmation(object sender, RoutedEventArgs e)
        {
            // With none of the four top-level options ticked, a notice is shown and nothing is
            // passed on.
            if ((!isChecked(m_CreatedBeforeOpt)) && (!isChecked(m_LastAccessedOpt2)) &&
                (!isChecked(m_RemoveChild)) && (!isChecked(m_RemoveAllStudents)))
            {
                MessageBox.Show(Properties.Resources.RemoveStudentsNoOption, Properties.Resources.PleaseNote);
                return;
            }

            DateTime? createdBeforeCurrent = null;
            // Both "current" dates depend on m_CreatedBeforeOpt; each stays null unless its own
            // sub-checkbox is also ticked.
            if ((isChecked(m_CreatedBeforeOpt)) && (m_CreatedBeforeCurrent.IsChecked == true))
                createdBeforeCurrent = m_CreatedBefore.SelectedDate;

            DateTime? lastAccessedCurrent = null;
            if ((isChecked(m_CreatedBeforeOpt)) && (m_LastAccessedCurrent.IsChecked == true))
                lastAccessedCurrent = m_LastAccessedBefore.SelectedDate;

            DateTime? lastAccessedRemove = null;
            // The removal cutoff is passed only when its option is ticked and a date is picked; an
            // empty picker gives null.
            if ((isChecked(m_LastAccessedOpt2)) && (m_LastAccessedBefore2.SelectedDate.HasValue))
                lastAccessedRemove = m_LastAccessedBefore2.SelectedDate;

            var confirmationDlg = new RemoveStudentsConfirmationWind(m_S,
                                                                     createdBeforeCurrent, lastAccessedCurrent,
                                                                     lastAccessedRemove,
                                                                     m_RemoveChild.IsChecked == true,
                                                                     m_RemoveAllStudents.IsChecked == true);
            // When the confirmation returns false, DialogResult is left unset and this window
            // stays open for changes.
            if (confirmationDlg.ShowDialog().Value)
                DialogResult = true;
        }

        private void onCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private static bool isChecked(System.Windows.Controls.Primitives.ToggleButton btn)
        {
            // The indeterminate (null) state is treated as unchecked.
            return (btn.IsChecked.HasValue) && (btn.IsChecked.Value);
        }
    }
}
