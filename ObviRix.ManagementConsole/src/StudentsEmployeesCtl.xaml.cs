/*
 * Lists the people of an establishment: students of a School (picked from a combo box when the
 * data context is an Organization) or employees of a Company. OnDataContextChanged sets titles and
 * buttons for the mode. UpdateUI then either builds a new CollectionPanel or refreshes the
 * existing one, depending on whether the establishment differs from currentEstablishment.
 * BuildPanel subscribes to the collection's completion event, whose handler invalidates each
 * user's classes or teams and rebuilds the rows, and ReleasePanel undoes that and disposes the old
 * panel before it is replaced. Refresh clears currentEstablishment to force a rebuild and uses
 * schoolCombo.Tag to remember which school should be selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Action = Allador.Util.Action;
using Res = ObviRix.ManagementConsole;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using System.Threading;
using System.Windows.Threading;

namespace ObviRix.ManagementConsole
{
    public partial class StudentsEmployeesCtl : UserControl, DalviLin.Runtime.IDataControl
    {
        /// <summary>
        /// Decides whether the disenroll button shows for schools and organizations; for companies
        /// and a null context it is collapsed.
        /// </summary>
        readonly bool allowDisenroll;
        /// <summary>
        /// Establishment whose panel is currently built; UpdateUI rebuilds only when this differs,
        /// and Refresh sets it to null to force that.
        /// </summary>
        Establishment currentEstablishment = null;

        /// <summary>
        /// Combo items may not have containers yet when Refresh sets a selection, so once
        /// generation finishes the school remembered in Tag is selected again.
        /// </summary>
        void OnGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (schoolCombo.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                if (schoolCombo.Tag != null)
                    schoolCombo.SelectedItem = schoolCombo.Tag;
            }
        }

        /// <summary>
        /// Three modes: an Organization shows the school combo and hides title1, a School shows
        /// title1 without the combo, and any other context gets employee wording and no disenroll
        /// button. For schools and organizations HigherEd picks Students over Pupils. A null
        /// context only hides the disenroll button and leaves the list as it was.
        /// </summary>
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                if (DataContext is Organization)
                {
                    schoolCombo.Visibility = Visibility.Visible;
                    title1.Visibility = Visibility.Collapsed;
                    title0.Text = ((Organization)DataContext).HigherEd ? Res.TS.Students : Res.TS.Pupils;
                    title2.Text = Res.TS.School;
                    addPersonButton.Content = Res.TS.AddStudentAccount;
                    refreshButton.Content = Res.TS.ImportStudentAccount;
                    disenrollStudents.Visibility = allowDisenroll ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    if (DataContext is School)
                    {
                        title0.Text = ((School)DataContext).HigherEd ? Res.TS.Students : Res.TS.Pupils;
                        title2.Text = Res.TS.School;
                        addPersonButton.Content = Res.TS.AddStudentAccount;
                        refreshButton.Content = Res.TS.ImportStudentAccount;
                        disenrollStudents.Visibility = allowDisenroll ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        title0.Text = Res.TS.Employees;
                        title2.Text = Res.TS.Company;
                        addPersonButton.Content = Res.TS.AddEmployeeAccount;
                        refreshButton.Content = Res.TS.ImportEmployeeAccount;
                        disenrollStudents.Visibility = Visibility.Collapsed;
                    }
                    schoolCombo.Visibility = Visibility.Collapsed;
                    title1.Visibility = Visibility.Visible;
                }
                UpdateUI();
            }
            else
            {
                disenrollStudents.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// When visible, rebuilds for the newly selected school, scrolling toward the item in Tag.
        /// The selection becomes the console-wide default establishment only while the combo is
        /// shown, so this handler does not overwrite it in school or company mode.
        /// </summary>
        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsVisible)
                UpdateUI(schoolCombo.Tag);
            if (schoolCombo.IsVisible && schoolCombo.SelectedItem != null)
                ManagementConsole.DefaultEstablishment = schoolCombo.SelectedItem as Establishment;
        }

        void UpdateUI()
        {
            UpdateUI(null);
        }

        /// <summary>
        /// RebuildUI first gives the combo a selection if it has items but none selected. The
        /// establishment is the data context when that is an Establishment, otherwise the combo's
        /// selection. A different establishment gets a newly built panel; the same one only
        /// refreshes the existing panel, scrolling to scrollIntoViewItem when given.
        /// </summary>
        void UpdateUI(object scrollIntoViewItem)
        {
            RebuildUI();
            Establishment est = DataContext as Establishment ?? schoolCombo.SelectedItem as Establishment;
            // With no establishment the list area is emptied.
            if (est == null)
                usersBorder.Child = null;
            if (currentEstablishment != est)
            {
                currentEstablishment = est;
                BuildPanel(scrollIntoViewItem);
            }
            else if (usersBorder.Child != null)
            {
                ((CollectionPanel)usersBorder.Child).Refresh(scrollIntoViewItem);
            }
        }

        void BuildPanel(object scrollIntoViewItem)
        {
            RebuildUI();
            // Keeps the reader's place: without an explicit target, the old panel's top item is
            // scrolled into view in the new one.
            if (scrollIntoViewItem == null && usersBorder.Child != null)
                scrollIntoViewItem = ((CollectionPanel)usersBorder.Child).TopItem;
            // Detaches and disposes the old panel before its replacement is assigned.
            ReleasePanel();
            Establishment est = DataContext as Establishment ?? schoolCombo.SelectedItem as Establishment;
            if (est != null)
            {
                // Row actions by role: any non-student gets Edit, Delete and Activations, and
                // staff also get Reset account.
                List<Action> actions = new List<Action>();
                if (User.Current.UserType != UserType.Student)
                {
                    actions.Add(new Action(Res.TS.Edit, OnEditAccount));
                    actions.Add(new Action(Res.TS.Delete, OnDeleteAccount));
                    actions.Add(new Action(Res.TS.Activations, OnShowActivations));
                }
                if (User.Current.UserType == UserType.Staff)
                {
                    actions.Add(new Action(Res.TS.ResetAccount, OnResetAccount));
                }
                // Messaging needs the establishment's flag and, for a school under an
                // organization, the organization's flag too; a school with UseMessages true under
                // an organization with it false gets no Send message action.
                bool useMessages = est.UseMessages;
                if (est is School && ((School)est).Organization != null)
                    useMessages = useMessages && ((School)est).Organization.UseMessages;
                if (useMessages)
                    actions.Add(new Action(Res.TS.SendMessage, OnSendMessage));
                // The completion handler is attached before the collection is invalidated. Schools
                // get StudentPanel rows and any other establishment is cast to Company and gets
                // EmployeePanel rows; each row type has a creation callback that hides actions per
                // row.
                if (est is School)
                {
                    School school = (School)est;
                    school.Students.RequestItemsCompleted += new EventHandler(OnCollectionRequestItemsCompleted);
                    school.Students.Invalidate();
                    usersBorder.Child = new CollectionPanel(school.Students, typeof(StudentPanel), OnStudentPanelCreated, actions.ToArray());
                }
                else
                {
                    Company company = (Company)est;
                    company.Employees.RequestItemsCompleted += new EventHandler(OnCollectionRequestItemsCompleted);
                    company.Employees.Invalidate();
                    usersBorder.Child = new CollectionPanel(company.Employees, typeof(EmployeePanel), OnEmployeePanelCreated, actions.ToArray());
                }
                if (scrollIntoViewItem != null)
                    ((CollectionPanel)usersBorder.Child).ScrollIntoView(scrollIntoViewItem);
            }
            else
            {
                usersBorder.Child = null;
            }
        }

        /// <summary>
        /// Must run before usersBorder.Child is replaced, or the old collection would keep calling
        /// this control's handler; the removal matches because a new delegate on the same method
        /// and target equals the one added in BuildPanel.
        /// </summary>
        void ReleasePanel()
        {
            if (usersBorder.Child != null)
            {
                ((CollectionPanel)usersBorder.Child).Collection.RequestItemsCompleted -= new EventHandler(OnCollectionRequestItemsCompleted);
                ((CollectionPanel)usersBorder.Child).Dispose();
            }
        }

        /// <summary>
        /// Runs on the Dispatcher. The sender is enumerated as a sequence of User: academic users
        /// get their class lists invalidated and the rest their team lists. The row panels are then
        /// rebuilt and the account selected in ManageAccountLookup is scrolled into view.
        /// </summary>
        void OnCollectionRequestItemsCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                foreach (User u in (System.Collections.IEnumerable)sender)
                {
                    if (u.IsAcademicUser)
                        u.AsStudent.InvalidateClasses();
                    else
                        u.AsProfessionalUser.InvalidateTeams();
                }
                if (usersBorder.Child != null)
                {
                    ((CollectionPanel)usersBorder.Child).RebuildPanels();
                    ((CollectionPanel)usersBorder.Child).ScrollIntoView(ManageAccountLookup.SelectedAccount);
                }
            }));
        }

        /// <summary>
        /// Opens a non-modal message window for the row's data context.
        /// </summary>
        static void OnSendMessage(object sender, ActionArgs e)
        {
            SendMessage sm = new SendMessage(e.DataContext);
            sm.Show();
        }

        /// <summary>
        /// Deletes the row's user, passing true, then refreshes the list; this handler shows no
        /// confirmation prompt.
        /// </summary>
        void OnDeleteAccount(object sender, ActionArgs e)
        {
            ((User)e.DataContext).Delete(true);
            ((CollectionPanel)usersBorder.Child).Refresh();
        }

        /// <summary>
        /// Shows the user's activations in a modal dialog.
        /// </summary>
        static void OnShowActivations(object sender, ActionArgs e)
        {
            Activations act = new Activations((User)e.DataContext);
            act.ShowDialog();
        }

        /// <summary>
        /// After a Yes (No is the default button), queues a critical ResetAccount command with the
        /// display name and ID; OnResetCommandStatusChanged reports its outcome.
        /// </summary>
        void OnResetAccount(object sender, ActionArgs e)
        {
            User u = (User)e.DataContext;
            if (System.Windows.Forms.MessageBox.Show(Res.TS.ResetAccountQuestion + u.DisplayName + Res.TS.ResetAccountQuestionEnd,
                Res.TS.AppName,
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question,
                System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
            {
                Command cmd = new Command { Critical = true, CommandType = CommandType.ResetAccount };
                cmd.SetParamByName("displayname", u.DisplayName);
                cmd.SetParamByName("username", u.ID.ToString());
                DataClientQueue.Add(cmd, OnResetCommandStatusChanged);
            }
        }

        /// <summary>
        /// Only Completed and Failed produce a message, each posted to the Dispatcher with the
        /// display name read back from the command's parameters.
        /// </summary>
        void OnResetCommandStatusChanged(Command cmd)
        {
            if (cmd.Status == CommandStatus.Completed)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    System.Windows.Forms.MessageBox.Show(
                        Res.TS.ResetAccountCompleted + cmd.GetParamByName("displayname") + Res.TS.ResetAccountCompletedEnd,
                        Res.TS.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                }));
            }
            else if (cmd.Status == CommandStatus.Failed)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    System.Windows.Forms.MessageBox.Show(
                        Res.TS.ResetAccountFailed + cmd.GetParamByName("displayname") + Res.TS.ResetAccountFailedEnd,
                        Res.TS.AppName);
                }));
            }
        }

        /// <summary>
        /// A student viewing another person's row loses the Edit, Delete and Activations links.
        /// </summary>
        static void OnStudentPanelCreated(object sender, PanelCreationArgs e)
        {
            if (User.Current.UserType == UserType.Student && e.Panel.DataContext != User.Current)
            {
                ((StudentPanel)e.Panel).HideAction(Res.TS.Edit);
                ((StudentPanel)e.Panel).HideAction(Res.TS.Delete);
                ((StudentPanel)e.Panel).HideAction(Res.TS.Activations);
            }
        }

        /// <summary>
        /// Employee rows keep Edit, Delete and Activations only for staff, company administrators,
        /// or the signed-in user's own row.
        /// </summary>
        static void OnEmployeePanelCreated(object sender, PanelCreationArgs e)
        {
            if (User.Current.UserType != UserType.Staff && !User.Current.AsProfessionalUser.IsCompanyAdmin && e.Panel.DataContext != User.Current)
            {
                ((EmployeePanel)e.Panel).HideAction(Res.TS.Edit);
                ((EmployeePanel)e.Panel).HideAction(Res.TS.Delete);
                ((EmployeePanel)e.Panel).HideAction(Res.TS.Activations);
            }
        }

        /// <summary>
        /// The editor is opened later through the Dispatcher instead of inside the click handler;
        /// on a true result the list refreshes and scrolls to the edited user.
        /// </summary>
        void OnEditAccount(object sender, ActionArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                UserAccountEditor editor = new UserAccountEditor((User)e.DataContext);
                bool? r = editor.ShowDialog();
                if (r.HasValue && r.Value)
                    ((CollectionPanel)usersBorder.Child).Refresh(e.DataContext);
            }));
        }

        public void Refresh()
        {
            Refresh(null);
        }

        /// <summary>
        /// With no target, the default establishment is used. A user's school, or a School target,
        /// is stored in Tag and selected, so OnGeneratorStatusChanged and RebuildUI can restore it
        /// if the combo is not ready. Any other target is only passed on as the item to scroll to.
        /// </summary>
        public void Refresh(object scrollIntoViewItem)
        {
            if (scrollIntoViewItem == null)
                scrollIntoViewItem = ManagementConsole.DefaultEstablishment;
            // Forces UpdateUI to build a fresh panel.
            currentEstablishment = null;
            if (scrollIntoViewItem is User && ((User)scrollIntoViewItem).IsAcademicUser && ((User)scrollIntoViewItem).AsAcademicUser.School != null)
            {
                schoolCombo.Tag = ((User)scrollIntoViewItem).AsAcademicUser.School;
                schoolCombo.SelectedItem = ((User)scrollIntoViewItem).AsAcademicUser.School;
            }
            else if (scrollIntoViewItem is School)
            {
                schoolCombo.Tag = scrollIntoViewItem;
                schoolCombo.SelectedItem = scrollIntoViewItem;
            }
            UpdateUI(scrollIntoViewItem);
        }

        /// <summary>
        /// Opens the account editor for the current establishment. A School gets student wording,
        /// TS.Student in the disallowed list and TS.Student as the last argument. Anything else is
        /// treated as a company, with TS.Staff disallowed and an empty last argument. On a true
        /// result the list refreshes and scrolls to the new user.
        /// </summary>
        void OnAddPerson(object sender, RoutedEventArgs e)
        {
            Establishment est = DataContext as Establishment ?? schoolCombo.SelectedItem as Establishment;

            string title;
            List<string> disallowed = new List<string>();
            if (est is School)
            {
                title = Res.TS.AddStudent;
                disallowed.Add(TS.Student);
            }
            else // Company
            {
                title = Res.TS.AddEmployee;
                disallowed.Add(TS.Staff);
            }
            UserAccountEditor usr = new UserAccountEditor(title, est,
                disallowed.ToArray(),
                est is School ? TS.Student : "" );

            bool? r = usr.ShowDialog();
            if (r.HasValue)
            {
                if (r.Value)
                    ((CollectionPanel)usersBorder.Child).Refresh(usr.User);
            }
        }

        /// <summary>
        /// Gives the combo a selection when it has items but none selected: the Tag school if it is
        /// among the items, otherwise the first item. The nested UpdateUI call then finds a
        /// selection, so its own RebuildUI does not repeat this.
        /// </summary>
        void RebuildUI()
        {
            if (schoolCombo.SelectedItem == null && schoolCombo.Items.Count > 0)
            {
                schoolCombo.SelectedItem = schoolCombo.Tag != null && schoolCombo.Items.Contains(schoolCombo.Tag) ? schoolCombo.Tag : schoolCombo.Items[0];
                UpdateUI(null);
            }
        }


        /// <summary>
        /// The list refreshes after the import dialog closes, whatever its result.
        /// </summary>
        void OnImportPersonal(object sender, RoutedEventArgs e)
        {
            Establishment est = DataContext as Establishment ?? schoolCombo.SelectedItem as Establishment;
            ImportPersonalAccount impa = new ImportPersonalAccount(est);
            impa.ShowDialog();
            ((CollectionPanel)usersBorder.Child).Refresh();
        }

        /// <summary>
        /// Event handler form of RebuildUI.
        /// </summary>
        void OnRebuildUI(object sender, EventArgs e)
        {
            RebuildUI();
        }

        /// <summary>
        /// Opens the student removal dialog for the school in context or selected in the combo;
        /// nothing happens when neither is a School.
        /// </summary>
        void OnDisenrollStudents(object sender, EventArgs e)
        {
            School sch = DataContext as School ?? schoolCombo.SelectedItem as School;
        
                if (sch != null)
                {
                    RemoveStudents rs = new RemoveStudents(sch);
                    rs.ShowDialog();
                }
        }
    }
}
