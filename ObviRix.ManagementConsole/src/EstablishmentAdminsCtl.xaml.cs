/*
 * Lists the administrators of a school or company and offers per-administrator actions. When the
 * data context is an Organization, a combo box chooses among its schools; for any other context
 * the single establishment is shown in a text block instead. The establishment is taken from
 * DataContext when it is an Establishment, otherwise from the combo selection. The est field
 * caches the establishment currently shown so the admin panel is rebuilt only when that changes
 * and is otherwise just refreshed. The combo's Tag remembers which establishment to reselect once
 * items are generated or laid out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DalviLin.Data;
using DalviLin.Controls;
using DalviLin.Runtime;
using Allador.Util;
using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for EstablishmentAdminsCtl.xaml
    /// </summary>
    public partial class EstablishmentAdminsCtl : UserControl, IDataControl
    {
        /// <summary>
        /// Establishment whose administrators are currently shown; resetting it to null makes the
        /// next RefreshControls treat any establishment as a change and rebuild the panel.
        /// </summary>
        Establishment est = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EstablishmentAdminsCtl()
        {
            this.InitializeComponent();
            // Lets the establishment remembered in Tag be reselected each time the combo finishes
            // generating its item containers.
            cmbEstablishment.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
        }

        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Acts only once containers exist; a null Tag means no establishment has been
            // remembered, so the current selection is left alone.
            if (cmbEstablishment.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                if (cmbEstablishment.Tag != null)
                    cmbEstablishment.SelectedItem = cmbEstablishment.Tag;
            }
        }

        /// <summary>
        /// Called when data context changes.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">Event arguments.</param>
        private void dataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Cleared so the refresh below always rebuilds the panel for the new context.
            est = null;
            if (this.DataContext != null)
            {
                // An organization has several schools, so the combo is shown for picking one.
                if (this.DataContext is Organization)
                {
                    cmbEstablishment.Visibility = Visibility.Visible;
                    txtSingleEst.Visibility = Visibility.Collapsed;
                    // Higher-education contexts use the literal "School:" label; others use the
                    // localized school string.
                    label.Text = ((Organization)DataContext).HigherEd ? "School:" : Strings.TXT_SCHOOL + ":";
                    emptyLabel.Text = ((Organization)DataContext).HigherEd ? Strings.STR_NOSCHOOLSFOUNDORG : Strings.STR_NOSCHOOLSFOUND;
                }
                else
                {
                    if (DataContext is School)
                    {
                        label.Text = ((School)DataContext).HigherEd ? "School:" : Strings.TXT_SCHOOL + ":";
                        emptyLabel.Text = ((School)DataContext).HigherEd ? Strings.STR_NOSCHOOLSFOUNDORG : Strings.STR_NOSCHOOLSFOUND;
                    }
                    else
                    {
                        // Any context that is neither an Organization nor a School gets company
                        // wording.
                        label.Text = Strings.TXT_COMPANY + ":";
                        emptyLabel.Text = Strings.STR_NOCOMPANIESFOUND;
                    }
                    // Single-establishment contexts need no picker.
                    cmbEstablishment.Visibility = Visibility.Collapsed;
                    txtSingleEst.Visibility = Visibility.Visible;
                }
                // Null means no particular item is scrolled into view after the refresh.
                RefreshControls(null);
            }
        }

        /// <summary>
        /// Ensures an establishment is selected in the combobox.
        /// </summary>
        private void ensureEstablishmentIsSelected()
        {
            // Acts only when nothing is selected and the list has items. The remembered Tag wins
            // if the list contains it; otherwise the first item is picked. The following
            // RefreshControls call re-enters this method but finds a selection, so it does not
            // loop.
            if (cmbEstablishment.SelectedItem == null && cmbEstablishment.Items.Count > 0)
            {
                cmbEstablishment.SelectedItem = cmbEstablishment.Tag != null && cmbEstablishment.Items.Contains(cmbEstablishment.Tag) ? cmbEstablishment.Tag : cmbEstablishment.Items[0];
                RefreshControls(null);
            }
        }

        /// <summary>
        /// Occurs when the selection in the combobox changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void cmbEstablishment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refreshes only while the control is visible, or when nothing has been shown yet; Tag
            // is passed so the remembered establishment is scrolled into view.
            if (IsVisible || est == null)
                RefreshControls(cmbEstablishment.Tag);
            // The default establishment is recorded only in organization mode, and only for a
            // non-null selection.
            if (cmbEstablishment.IsVisible)
                if (cmbEstablishment.SelectedItem != null) ManagementConsole.DefaultEstablishment = cmbEstablishment.SelectedItem as Establishment;
        }

        // Refreshes controls on screen.
        private void RefreshControls(object scrollIntoViewItem)
        {

            // Guarantees a selection before reading it, so the combo path has an establishment
            // whenever items exist.
            ensureEstablishmentIsSelected();
            // An Establishment data context takes precedence over the combo selection.
            Establishment selected_est = DataContext as Establishment ?? cmbEstablishment.SelectedItem as Establishment;
            // A changed establishment needs a new panel; the same one only needs its existing
            // panel refreshed.
            if (est != selected_est)
            {
                est = selected_est;
                ShowAdministrators(scrollIntoViewItem);
            }
            else
            {
                if (adminPanel.Child != null)
                    (adminPanel.Child as CollectionPanel).Refresh();
            }
        }

        // Shows administrators for the given establishment.
        private void ShowAdministrators(object scrollIntoViewItem)
        {
            // Resolves the establishment the same way RefreshControls does; this local shadows the
            // est field, which is left unchanged here.
            ensureEstablishmentIsSelected();
            Establishment est = DataContext as Establishment ?? cmbEstablishment.SelectedItem as Establishment;
            if (est != null)
            {
                // Full admin rights go to OASIS administrators, organization admins, the school
                // admin of this particular school, and company admins.
                bool isAdmin = User.Current.UserType == UserType.OASIS_Administrator
                    || (User.Current.IsAcademicUser
                    && (User.Current.AsAcademicUser.IsOrgAdmin
                       || (User.Current.AsAcademicUser.IsSchoolAdmin
                           && User.Current.AsAcademicUser.School == est)))
                    || (User.Current.IsProfessionalUser
                       && User.Current.AsProfessionalUser.IsCompanyAdmin);

                // Only admins may create accounts.
                btnCreateAccount.Visibility = isAdmin ? Visibility.Visible : Visibility.Collapsed;
                List<Action> actions = new List<Action>();

                // Edit, delete and activation-code actions are offered only to admins.
                if (isAdmin)
                {
                    actions.Add(new Action(Strings.STR_EDITACCOUNT, editUser));
                    actions.Add(new Action(Strings.STR_DELETE, deleteUser));
                    actions.Add(new Action(Strings.STR_ACTIVATIONCODES, activationCodes));
                }

                // Messaging needs the establishment's flag and, for a school inside an
                // organization, the organization's flag too. For example, a school with
                // UseMessages true in an organization with it false gets no send-message action.
                bool msgAllowed = est.UseMessages;
                if (est is School && ((School)est).Organization != null)
                    msgAllowed = msgAllowed && ((School)est).Organization.UseMessages;
                if (msgAllowed)
                    actions.Add(new Action(Strings.STR_SENDMESSAGE, sendMessage));

                // Invalidated before the new panel binds to the administrators collection.
                est.Administrators.Invalidate();
                // The previous panel is disposed before it is replaced.
                if (adminPanel.Child != null)
                    (adminPanel.Child as CollectionPanel).Dispose();
                adminPanel.Child = new CollectionPanel(
                    est.Administrators,                    
                    typeof(UserPanel),
                    actions.ToArray());
                // Brings the requested item, such as a just-edited user, into view.
                if (scrollIntoViewItem != null)
                    (adminPanel.Child as CollectionPanel).ScrollIntoView(scrollIntoViewItem);
            }
            else
            {
                // With no establishment, the button is hidden and the list is cleared.
                btnCreateAccount.Visibility = Visibility.Collapsed;
                adminPanel.Child = null;
            }
        }

        // Send message.
        private static void sendMessage(object sender, ActionArgs e)
        {
            // Non-modal message editor for the user the action was invoked on.
            ObviRix.SendMessage messageEditor = new ObviRix.SendMessage(e.DataContext);
            messageEditor.Show();
        }

        // Deletes user.
        void deleteUser(object sender, ActionArgs e)
        {
            ((User)e.DataContext).Delete(true);
            (adminPanel.Child as CollectionPanel).Refresh();
        }

        // Activation codes.
        static void activationCodes(object sender, ActionArgs e)
        {
            // Modal dialog for the selected user's activation codes.
            Activations codes = new Activations((User)e.DataContext);
            codes.ShowDialog();
        }

        // Edit user.
        void editUser(object sender, ActionArgs e)
        {
            // The editor is opened through the dispatcher, so the modal dialog starts after the
            // action's event handling has returned.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                UserAccountEditor editor = new UserAccountEditor((User)e.DataContext);
                bool? result = editor.ShowDialog();
                // The panel is refreshed, scrolling to the edited user, only when the dialog
                // returns true; cancel or null leaves it unchanged.
                if (result.HasValue && result.Value)
                    (adminPanel.Child as CollectionPanel).Refresh(e.DataContext);
            }
            ));
        }

        // Create account button click.
        private void btnCreateAccount_Click(object sender, RoutedEventArgs e)
        {
            // Same establishment resolution as ShowAdministrators.
            Establishment est = DataContext as Establishment
                ?? cmbEstablishment.SelectedItem as Establishment;

            // Schools offer academic account types; anything else gets company account types.
            bool isSchoolCreation = est is School;
            List<string> parameters = new List<string>();
            string defaultAccountType;
            if (isSchoolCreation)
            {                
                parameters.Add(Strings.TXT_EDUCATOR);
                parameters.Add(((School)est).HigherEd ? Strings.TXT_FACULTY : Strings.TXT_TEACHER);
                // The organization-admin type is offered only for a school that belongs to an
                // organization, and only to OASIS administrators or organization admins.
                if (((School)est).Organization != null &&
                    (User.Current.UserType == UserType.OASIS_Administrator
                     || User.Current.AsAcademicUser.IsOrgAdmin))
                    parameters.Add(Strings.TXT_ORGADMIN);
                // Default account type is faculty for higher-ed schools and teacher otherwise.
                defaultAccountType = ((School)est).HigherEd ? Strings.TXT_FACULTY : Strings.TXT_TEACHER;
            }
            else
            {                
                parameters.Add(Strings.TXT_EMPLOYEE);
                parameters.Add(Strings.TXT_PROFESSIONAL);                
                defaultAccountType = Strings.TXT_PROFESSIONAL;
            }
            UserAccountEditor editor = new UserAccountEditor(Strings.TXT_NEWACCOUNT, est, parameters.ToArray(), defaultAccountType);
            bool? result = editor.ShowDialog();
            // A null dialog result does nothing.
            if (result.HasValue)
            {
                // True means the account was created, so the list is refreshed and scrolled to the
                // new user; false with Promote opens the promote dialog, which refreshes on
                // success.
                if (result.Value)
                    (adminPanel.Child as CollectionPanel).Refresh(editor.User);
                else if (editor.Promote)
                {
                    PromoteToAdmin prommote = new PromoteToAdmin(est);
                    result = prommote.ShowDialog();
                    if (result.HasValue && result.Value)
                        (adminPanel.Child as CollectionPanel).Refresh(editor.User);
                }                    
            }            
        }

        #region IDataControl Members

        /// <summary>
        /// Refreshes the control's data.
        /// </summary>
        public void Refresh()
        {
            Refresh(null);
        }

        /// <summary>
        /// Refreshes the control's data.
        /// </summary>
        public void Refresh(object scrollIntoViewItem)
        {
            // Without an explicit item, the default establishment becomes the target to select and
            // scroll to.
            if (scrollIntoViewItem == null)
                scrollIntoViewItem = ManagementConsole.DefaultEstablishment;
            // Forces a rebuild rather than a light refresh.
            est = null;
            // For an academic user with a school, that school is remembered in Tag and selected so
            // the user's own list is shown.
            if (scrollIntoViewItem is User && (scrollIntoViewItem as User).IsAcademicUser && (scrollIntoViewItem as User).AsAcademicUser.School != null)
            {
                cmbEstablishment.Tag = (scrollIntoViewItem as User).AsAcademicUser.School;
                cmbEstablishment.SelectedItem = (scrollIntoViewItem as User).AsAcademicUser.School;
            }
            else if (scrollIntoViewItem is School)
            {
                // A School target is selected directly and remembered in Tag.
                cmbEstablishment.Tag = scrollIntoViewItem;
                cmbEstablishment.SelectedItem = scrollIntoViewItem;
            }
            ShowAdministrators(scrollIntoViewItem);
        }

        #endregion

        /// <summary>
        /// LayoutUpdated fires after every layout pass, so a selection is made as soon as the combo
        /// has items.
        /// </summary>
        private void cmbEstablishment_LayoutUpdated(object sender, EventArgs e)
        {
            ensureEstablishmentIsSelected();
        }
    }
}
