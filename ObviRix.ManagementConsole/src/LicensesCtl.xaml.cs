/*
 * Shows the licenses of one establishment in a CollectionPanel and offers actions on each license.
 * The establishment is the DataContext when that is an Establishment; otherwise it is the school
 * chosen in the combo box. m_cboSchool.Tag holds the school to reselect once the combo's bound
 * items are generated. Selection changes, Refresh, loading and DataContext changes all lead to
 * UpdateData, which rebuilds the panel when the establishment changes and otherwise refreshes it.
 * Support users also get add, edit and delete actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Runtime;
using DalviLin.Controls;
using DalviLin.Data;
using WPFColor = System.Windows.Media.Color;
using WPFColors = System.Windows.Media.Colors;
using Allador.Util;
using DalviLin.WCF.PortalService;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for LicensesCtl.xaml
	/// </summary>
	public partial class LicensesCtl : UserControl, IDataControl
	{
        /// <summary>
        /// The establishment the current CollectionPanel was built for. UpdateData compares the
        /// newly resolved establishment with it to decide between rebuilding the panel and
        /// refreshing it.
        /// </summary>
        Establishment m_establishment = null;

        public LicensesCtl()
		{
            InitializeComponent();

            // Can the user add or remove licenses?
            m_CmdAdd.Visibility = User.Current.UserType == UserType.AlladorSupport ? Visibility.Visible : Visibility.Collapsed;

            // When the schools are populated into the combo box via binding,
            // remember to fix its selection
            m_cboSchool.ItemContainerGenerator.StatusChanged += OnContainerGeneratorStatusChanged;
		}

        void OnContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // Status changes several times while the combo fills from its binding. The remembered
            // Tag is applied only once the containers are generated.
            if (m_cboSchool.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;

            if (m_cboSchool.Tag != null)
                m_cboSchool.SelectedItem = m_cboSchool.Tag;
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Data is reloaded only while this control is shown. The selected school becomes the
            // console-wide default only when the combo is visible, meaning the user is picking
            // among schools.
            if (this.IsVisible)
                UpdateData();

            if (m_cboSchool.IsVisible && m_cboSchool.SelectedItem != null)
                ManagementConsole.DefaultEstablishment = m_cboSchool.SelectedItem as DalviLin.Data.Establishment;
        }

        void UpdateData()
        {
            // OnLoaded first picks a school when the combo has items but no selection. It may call
            // UpdateData itself, in which case m_establishment already matches when this call
            // continues, so this call only refreshes the panel.
            OnLoaded(null, null);

            Establishment data;

            if (this.DataContext is Establishment)
                data = (Establishment)this.DataContext;
            else
                data = m_cboSchool.SelectedItem as Establishment;

            if (data == null)
                m_borderPanel.Child = null;

            // A different establishment, including a change to or from null, rebuilds the panel
            // with a fresh action list. Edit and delete are added only for support users. The same
            // establishment takes the else branch and refreshes the existing panel instead.
            if (m_establishment != data)
            {
                m_establishment = data;

                List<Allador.Util.Action> actions = new List<Allador.Util.Action>();
                actions.Add(new Allador.Util.Action(Resource.Text_View, View));
                actions.Add(new Allador.Util.Action(Resource.Text_Activated_Users, Activations));

                if (User.Current.UserType == UserType.AlladorSupport)
                {
                    actions.Add(new Allador.Util.Action(Resource.Text_Edit, EditLicense));
                    actions.Add(new Allador.Util.Action(Resource.Menu_DeleteLicense, Delete));
                }

                // The previous panel is disposed before it is replaced. For example, switching
                // from school A to school B disposes A's panel and builds a new one over
                // B.Licenses.
                if (m_borderPanel.Child != null)
                    (m_borderPanel.Child as DalviLin.Controls.CollectionPanel).Dispose();

                if (data != null)
                {
                    data.Licenses.Invalidate();
                    m_borderPanel.Child = new CollectionPanel(data.Licenses, typeof(LicensePanel), actions.ToArray());
                }
                else
                    m_borderPanel.Child = null;
            }
            else
            {
                if (m_borderPanel.Child != null)
                    (m_borderPanel.Child as DalviLin.Controls.CollectionPanel).Refresh();
            }

        }

        /// <summary>
        /// Each action handler gets the chosen license from ActionArgs.DataContext and opens a
        /// modal window for it. The handlers are static and do not touch this control's state.
        /// </summary>
        static void View(object sender, ActionArgs args)
        {
            License license = args.DataContext as License;

            ActivationTool wnd = new ActivationTool(license);
            wnd.ShowDialog();
        }

        static void Activations(object sender, ActionArgs args)
        {
            License license = args.DataContext as License;

            ActivatedUsers wnd = new ActivatedUsers(license);
            wnd.ShowDialog();
        }

        static void EditLicense(object sender, ActionArgs args)
        {
            License l = args.DataContext as License;

            LicenseEditor wnd = new LicenseEditor(l);
            wnd.ShowDialog();
        }

        static void Delete(object sender, ActionArgs args)
        {
            License l = args.DataContext as License;

            // The prompt appends the license description to the confirmation text. Nothing changes
            // unless the dialog returns true.
            LicenseDeleteWnd wnd = new LicenseDeleteWnd(Resource.Text_DeleteTheLicense + l.Description);
            if (wnd.ShowDialog() == true)
            {
                // The license is flagged deleted and saved. A critical DeleteLicense command is
                // then queued with the ID and the user's choice about deleting activations.
                // Finally the owning establishment's license list is refreshed.
                l.Deleted = true;
                l.Save();

                Command cmd = new Command();
                cmd.Critical = true;
                cmd.CommandType = CommandType.DeleteLicense;
                cmd.SetParamByName("ID", l.ID.ToString());
                cmd.SetParamByName("DeleteActivations", wnd.DeleteActivations.ToString());
                DataClientQueue.Add(cmd);

                l.Establishment.Licenses.Refresh();
            }
        }

        void New(object sender, RoutedEventArgs e)
        {
            // The establishment is resolved the same way as in UpdateData and handed to the editor
            // as its DataContext for the new license.
            Establishment data;

            if (this.DataContext is Establishment)
                data = (Establishment)this.DataContext;
            else
                data = m_cboSchool.SelectedItem as Establishment;

            LicenseEditor wnd = new LicenseEditor();
            wnd.DataContext = data;
            wnd.ShowDialog();
        }

        #region IDataControl Members

        public void Refresh()
        {
            Refresh(null);
        }

        public void Refresh(object scrollIntoViewItem)
        {
            // With no item given, the last school chosen in the combo is used. An academic user
            // with a school selects that school, and a School selects itself. Tag is set too, so
            // the choice is restored once the combo's items are generated. Any other type leaves
            // the selection as it is before the panel is updated.
            if (scrollIntoViewItem == null)
                scrollIntoViewItem = ManagementConsole.DefaultEstablishment;

            if (scrollIntoViewItem is User && ((User)scrollIntoViewItem).IsAcademicUser && ((User)scrollIntoViewItem).AsAcademicUser.School != null)
            {
                m_cboSchool.Tag = ((User)scrollIntoViewItem).AsAcademicUser.School;
                m_cboSchool.SelectedItem = ((User)scrollIntoViewItem).AsAcademicUser.School;
            }
            else if (scrollIntoViewItem is School)
            {
                m_cboSchool.Tag = scrollIntoViewItem;
                m_cboSchool.SelectedItem = scrollIntoViewItem;
            }

            UpdateData();
        }

        #endregion

        void OnLoaded(object sender, EventArgs e)
        {
            if (m_cboSchool.SelectedItem == null && m_cboSchool.Items.Count > 0)
            {
                // The remembered school is preferred; the first item is used when nothing was
                // remembered or the remembered school is not listed. OnLoaded also runs on every
                // LayoutUpdated, so this check must stay cheap.
                m_cboSchool.SelectedItem = (m_cboSchool.Tag != null && m_cboSchool.Items.Contains(m_cboSchool.Tag)) ? m_cboSchool.Tag : m_cboSchool.Items[0];
                UpdateData();
            }
        }

        void OnDataContextChange(object s, DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext is ignored. An Organization shows the combo so that one of its
            // schools can be picked. A Company or School is a fixed establishment, so the combo is
            // hidden and a text shown in its place. For schools and organizations, the heading
            // follows the HigherEd flag.
            if (this.DataContext != null)
            {
                if (this.DataContext is Organization)
                {
                    m_cboSchool.Visibility = Visibility.Visible;
                    m_txtSchool.Visibility = Visibility.Collapsed;
                    m_txtSchoolType.Text = ((Organization)this.DataContext).HigherEd ?
                        Resource.Text_SchoolLicenses_HED :
                        Resource.Text_SchoolLicenses_K12;
                }
                else
                {
                    // Any DataContext that is neither an Organization nor a Company is cast to
                    // School here to choose the heading.
                    if (this.DataContext is Company)
                        m_txtSchoolType.Text = Resource.Text_CompanyLicenses;
                    else
                        m_txtSchoolType.Text = ((School)this.DataContext).HigherEd ? Resource.Text_SchoolLicenses_HED : Resource.Text_SchoolLicenses_K12;

                    m_cboSchool.Visibility = Visibility.Collapsed;
                    m_txtSchool.Visibility = Visibility.Visible;
                }

                UpdateData();
            }
        }
    }
}
