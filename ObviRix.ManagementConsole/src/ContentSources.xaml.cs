/*
 * A WPF user control that shows content-source scopes (last resort, company or school, machine,
 * user) for whatever the DataContext holds: an organization with a selectable establishment list,
 * a single establishment, or a user. DataContextChanged sets section visibility and the title,
 * then Scope rebuilds the scope panels, caching the last establishment in _doneScope so repeated
 * selection or layout events skip repopulating. Refresh, the item-generator handler and the layout
 * handler keep an establishment selected, using the list's Tag as the remembered choice. A button
 * queues an urgent course-outline update command for the current establishment and reports failure
 * on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Data;
using DalviLin.Controls;
using DalviLin.WCF.PortalService;
using System.Threading;
using System.Windows.Threading;


namespace ObviRix.ManagementConsole
{
    public partial class ContentSources : UserControl, DalviLin.Runtime.IDataControl
    {
		public ContentSources()
		{
			InitializeComponent();

			// Containers can be generated after SelectedItem is set, so the choice stored in Tag
			// is applied again once containers exist.
			_establishments.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
			// The last-resort scope is populated once here with an empty ID and no name; Scope
			// never changes it.
			_lastResortScope.Populate(Guid.Empty, null, ScopeType.LastResort, true, true);
		}

		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			if (_establishments.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				if (_establishments.Tag != null)
					_establishments.SelectedItem = _establishments.Tag;
			}
		}

		#region IDataControl

		public void Refresh()
		{
			Refresh(null);
		}

		public void Refresh(object scrollIntoViewItem)
		{
			// With no argument the console-wide default establishment is used, which
			// MySchools_SelectionChanged keeps current.
			if (scrollIntoViewItem == null)
				scrollIntoViewItem = ManagementConsole.DefaultEstablishment;

			// A user selects their school and a school selects itself; anything else, such as a
			// company, leaves the selection alone but still forces a rescope. Tag remembers the
			// choice for later reselection.
			if (scrollIntoViewItem is User && ((User)scrollIntoViewItem).IsAcademicUser && ((User)scrollIntoViewItem).AsAcademicUser.School != null)
			{
				_establishments.Tag = ((User)scrollIntoViewItem).AsAcademicUser.School;
				_establishments.SelectedItem = ((User)scrollIntoViewItem).AsAcademicUser.School;
			}
			else if (scrollIntoViewItem is School)
			{
				_establishments.Tag = scrollIntoViewItem;
				_establishments.SelectedItem = scrollIntoViewItem;
			}

			Scope(true);
		}

		private void ValidateDefaultSelection()
		{
			// Runs on every layout pass but acts only when the list has items and nothing is
			// selected, falling back to the remembered Tag, else the first item.
			if (_establishments.SelectedItem == null && _establishments.Items.Count > 0)
			{
				_establishments.SelectedItem = _establishments.Tag ?? _establishments.Items[0];
				Scope(false);
			}
		}

		private void ItemsControl_LayoutUpdated(object sender, EventArgs e)
		{
			ValidateDefaultSelection();
		}

		#endregion

		private void MySchools_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.IsVisible)
				Scope(false);

			// Selections made while the list is collapsed, as in establishment or user contexts,
			// are not saved as the console default.
			if (_establishments.IsVisible && _establishments.SelectedItem != null)
				ManagementConsole.DefaultEstablishment = _establishments.SelectedItem as Establishment;
		}


		private Establishment _doneScope = null;

		/// <summary>
		/// forceUpdate both bypasses the visibility check and clears the cache so the panels are
		/// rebuilt.
		/// </summary>
		private void Scope(bool forceUpdate)
		{
			if (!IsVisible && !forceUpdate)
				return;
			
			if (forceUpdate)
				_doneScope = null;

			// An establishment DataContext takes precedence over the list selection; otherwise the
			// list selection is used, which may be null.
			Establishment scope = (DataContext as Establishment) ?? (Establishment)_establishments.SelectedItem;

			// User contexts always repopulate because the cache only tracks establishments; two
			// calls with the same null scope still rebuild the user panels.
			if (scope != _doneScope || (DataContext is User))
			{
				if (scope != null)
				{
					_companyScope.Visibility = Visibility.Visible;
					_machineScope.Visibility = Visibility.Collapsed;
					_userScope.Populate(Guid.Empty, null, ScopeType.User, false, true);

					if (scope is Company)
						_companyScope.Populate(scope.ID, scope.Name, ScopeType.Company, true, false);
					else
						_companyScope.Populate(scope.ID, scope.Name, ((School)scope).HigherEd ? ScopeType.HigherEd : ScopeType.School, true, false);
				}
				else if (DataContext is User)
				{
					_companyScope.Visibility = Visibility.Visible;

					User user = (User)DataContext;

					_machineScope.Populate(Guid.Empty, null, ScopeType.Machine, true, false);
					_machineScope.Visibility = Visibility.Visible;

					_userScope.Populate(user.ID, user.FirstName, ScopeType.User, true, false);
				
					// The final Populate argument is true unless the user administers their school
					// or company; users with neither affiliation get no company scope.
					if (user.IsAcademicUser && user.AsAcademicUser.School != null)
						_companyScope.Populate(user.AsAcademicUser.School.ID, user.AsAcademicUser.School.Name, user.AsAcademicUser.School.HigherEd ? ScopeType.HigherEd : ScopeType.School, true, !user.AsAcademicUser.IsSchoolAdmin);
					else if (user.IsProfessionalUser && user.AsProfessionalUser.Company != null)
						_companyScope.Populate(user.AsProfessionalUser.Company.ID, user.AsProfessionalUser.Company.Name, ScopeType.Company, true, !user.AsProfessionalUser.IsCompanyAdmin);
					else
						_companyScope.Visibility = Visibility.Collapsed;
				}

				// Recorded even when null, so a later call with the same scope is skipped unless
				// forced or the context is a user.
				_doneScope = scope;
			}
		}

		private void ContentSources_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A null DataContext leaves the previous layout and scopes in place.
			if (this.DataContext != null)
			{
				if (this.DataContext is Organization)
				{
					this._establishments.Visibility = System.Windows.Visibility.Visible;
					this._fromMyNetworks.Visibility = System.Windows.Visibility.Visible;
					this._fromOtherMachines.Visibility = System.Windows.Visibility.Collapsed;
					this._publicTitle.Text = ((Organization)DataContext).HigherEd ? "My Higher Ed Programs" : "My School Programs";
				}
				else if (this.DataContext is Establishment)
				{
					this._publicTitle.Text = (this.DataContext is Company) ? "My Company Programs" : ((School)this.DataContext).HigherEd ? "My Higher Ed Programs" : "My School Programs";
					// Single-establishment and user contexts hide the list and the networks
					// section and show the other-machines section instead.
					this._establishments.Visibility = System.Windows.Visibility.Collapsed;
					this._fromMyNetworks.Visibility = System.Windows.Visibility.Collapsed;
					this._fromOtherMachines.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					this._publicTitle.Text = "My Programs";
					this._establishments.Visibility = System.Windows.Visibility.Collapsed;
					this._fromMyNetworks.Visibility = System.Windows.Visibility.Collapsed;
					this._fromOtherMachines.Visibility = System.Windows.Visibility.Visible;
				}
				Scope(true);
			}
		}

		private void CheckForPatches_Click(object sender, EventArgs e)
		{
			// scope is null when nothing is selected and DataContext is not an establishment,
			// in which case no request is queued.
			Establishment scope = (DataContext as Establishment) ?? (Establishment)_establishments.SelectedItem;
			if (scope == null)
				return;

			// The command carries the establishment ID under the parameter name "ee"; the
			// completion handler reacts only to failure.
			Command command = new Command();
			command.CommandType = CommandType.UpdateCourseOutlines;
			command.Priority = CommandPriority.Urgent;
			command.Critical = true;
			command.SetParamByName("ee", scope.ID.ToString());

			DataClientQueue.Add(command, new CommandHandler(CommandCompleted));
		}

		private void CommandCompleted(Command command)
		{
			if (command.Status == CommandStatus.Failed)
			{
				// The completion callback may run off the UI thread, so the message box is shown
				// through the dispatcher.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
				{
					System.Windows.Forms.MessageBox.Show("Checking for Updated Programs Files failed. Check your Network Connection.", "Request Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				}));
			}
		}

		private void FeedbackLink_Click(object sender, EventArgs e)
		{
			// The feedback activity type is resolved by assembly-qualified name at run time; if it
			// cannot be found, GetType returns null and that null is passed on.
			Type c = Type.GetType("ObviRix.DalviLin.Feedback.FeedbackActivity,ObviRix.DalviLin.Feedback");

			DalviLin.Runtime.Workflow.StartActivity(c);
		}

	}
}
