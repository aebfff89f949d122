/*
 * Lets the user pick people from a license's school or company, counts how many activation seats
 * that choice would use, and submits one activation command for them. Assigning the license as
 * DataContext fills the title list and the user categories. Each category change rebuilds a
 * CollectionPanel for the matching group, with a Filter built on Is_NotCurrentlyActivated. Panel
 * creation, selection changes and collection loads all feed back into RecalculateActivationTotal,
 * which checks each item against activatedUsers, a set refreshed whenever the license's
 * activated-user collection finishes loading. Activate gathers the same users into a command and
 * closes the dialog, and a static callback invalidates cached license data once the command
 * succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;

namespace ObviRix.ManagementConsole
{
	public partial class ActivationTool : Window
	{
		#region Private/Protected Attributes
		/// <summary>
		/// Users already activated on the license, keyed by the User object with the value true.
		/// Hashtable lookups give null for a missing key, and every activation check relies on that
		/// null.
		/// </summary>
		private readonly Hashtable activatedUsers = new Hashtable();
		/// <summary>
		/// Maps each listed item (the DataContext of its panel) to the panel that currently shows
		/// it, so selection can be read per item and carried over when a panel is recreated.
		/// </summary>
		private readonly Hashtable loadedSelectPanels = new Hashtable();
		/// <summary>
		/// Student collections of listed classes that this window has subscribed to, kept so
		/// PopulateUserCollectionTypes can unsubscribe every one before new subscriptions are made.
		/// </summary>
		private readonly List<IManagedCollection> loadedUserCollections = new List<IManagedCollection>();
		#endregion

		#region Constructor
		public ActivationTool(License license)
		{
			InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, IconImage);

			// OnDataContextChanged and the other handlers cast DataContext straight to License, so
			// it must hold a License.
			DataContext = license;
		}
		#endregion

		#region Event Handlers
		private void OnCancelClicked(object sender, RoutedEventArgs args)
		{
			// Setting DialogResult on a modal window closes it, here with a false result.
			DialogResult = false;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			License license = (License)DataContext;

			// Add product titles
			foreach (Product product in license.Titles)
			{
				TextBlock sCurrentTitle = new TextBlock();
				sCurrentTitle.Text = product.DisplayTitle;
				sCurrentTitle.Margin = new Thickness(0, 0, 0, 0);
				sCurrentTitle.Width = Double.NaN;
				sCurrentTitle.Height = Double.NaN;
				sCurrentTitle.Foreground = (System.Windows.Media.Brush)Resources["PurpleFontColor"];
				TitleList.Children.Add(sCurrentTitle);
			}


			// Subscribing before the first refresh means a load that finishes later still rebuilds
			// activatedUsers. OnOwnerDataContextChanged removes this subscription.
			license.ActivatedUsers.RequestItemsCompleted += OnActivatedUsersRequestItemsCompleted;
			Refresh_ActivatedUserList();

			// Determine the user category to present by default
			Company sCompany = Company.LoadById(license.EntityGuid);
			// Category items are added here only when the entity loads as a Company. Index 0 picks
			// the employee category as the default.
			if (sCompany != null)
			{
				UserCategoryComboBox.Items.Clear();
				UserCategoryComboBox.Items.Add(Resources_Language.CATEGORY_EMPLOYEE);
				UserCategoryComboBox.Items.Add(Resources_Language.CATEGORY_MANAGER);
				UserCategoryComboBox.Items.Add(Resources_Language.CATEGORY_ADMINISTRATOR);
				UserCategoryComboBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Refills activatedUsers from whatever ActivatedUsers currently enumerates. Clearing first
		/// drops users who are no longer activated.
		/// </summary>
		private void Refresh_ActivatedUserList()
		{
			lock (this)
			{
				activatedUsers.Clear();
				License license = (License)DataContext;
				foreach (User user in license.ActivatedUsers)
				{
					activatedUsers[user] = true;
				}
			}
		}

		private void OnActivatedUsersRequestItemsCompleted(object sender, EventArgs args)
		{
			Refresh_ActivatedUserList();
			// The set is rebuilt on the thread that raised the event, while the list rebuild is
			// queued to the window's Dispatcher because it touches controls.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(Re_PopulateSelectableUsers));
		}

		private void Populate_UserCollectionTypes(object sender, EventArgs args)
		{
			// Only fills an empty selection and leaves an existing choice alone.
			if (UserCategoryComboBox.SelectedItem == null && UserCategoryComboBox.Items.Count > 0)
				UserCategoryComboBox.SelectedIndex = 0;
		}

		private void OnUserCategory_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
		{
			Re_PopulateSelectableUsers();
		}

		private void Re_PopulateSelectableUsers()
		{
			if (UserCategoryComboBox.SelectedItem != null)
			{
				// Unsubscribe from old panel change handlers
				foreach (object o in loadedSelectPanels.Values)
				{
					if (o is ISelectPanel)
						((ISelectPanel)o).SelectedChanged -= OnPanelSelectedChanged;
				}
				// After clearing, no selection carries over between categories, because
				// OnPanelCreated copies Selected only from panels still in this table.
				loadedSelectPanels.Clear();

				// Detach from the previous user list
				License license = (License)DataContext;
				// Detaching the old collection stops its late completions from recalculating
				// against the new list.
				if (UserListPanel.Child != null)
					((CollectionPanel)UserListPanel.Child).Collection.RequestItemsCompleted -= OnPanelCollectionItemsCompleted;
				UserListPanel.Child = null;

				CollectionPanel sShowPanel = null;

				// Based on the current org type, load class, student, teacher, employee, manager or administrator listing
				School school = School.LoadById(license.EntityGuid);
				if (school != null)
				{
					switch ((string)UserCategoryComboBox.SelectedItem)
					{
						case Resources_Language.CATEGORY_CLASS:
							school.Classes.Refresh();
							sShowPanel = new CollectionPanel(school.Classes, typeof(ClassActivatePanel), OnPanelCreated);
							break;
						case Resources_Language.CATEGORY_STUDENT:
							sShowPanel = new CollectionPanel(school.Students, typeof(UserActivatePanel), OnPanelCreated, new Filter(Resources_Language.ACTIVATION_RESULT_DEACTIVATED, true, Is_NotCurrentlyActivated));
							break;
						case Resources_Language.CATEGORY_TEACHER:
							sShowPanel = new CollectionPanel(school.Teachers, typeof(UserActivatePanel), OnPanelCreated, new Filter(Resources_Language.ACTIVATION_RESULT_DEACTIVATED, true, Is_NotCurrentlyActivated));
							break;
						case Resources_Language.CATEGORY_ADMINISTRATOR:
							sShowPanel = new CollectionPanel(school.Administrators, typeof(UserActivatePanel), OnPanelCreated, new Filter(Resources_Language.ACTIVATION_RESULT_DEACTIVATED, true, Is_NotCurrentlyActivated));
							break;
					}
				}
				else
				{
					Company company = Company.LoadById(license.EntityGuid);
					if (company != null)
					{
						switch ((string)UserCategoryComboBox.SelectedItem)
						{
							case Resources_Language.CATEGORY_EMPLOYEE:
								sShowPanel = new CollectionPanel(company.Employees, typeof(UserActivatePanel), OnPanelCreated, new Filter(Resources_Language.ACTIVATION_RESULT_DEACTIVATED, true, Is_NotCurrentlyActivated));
								break;
							case Resources_Language.CATEGORY_MANAGER:
								sShowPanel = new CollectionPanel(company.Managers, typeof(UserActivatePanel), OnPanelCreated, new Filter(Resources_Language.ACTIVATION_RESULT_DEACTIVATED, true, Is_NotCurrentlyActivated));
								break;
							case Resources_Language.CATEGORY_ADMINISTRATOR:
								sShowPanel = new CollectionPanel(company.Administrators, typeof(UserActivatePanel), OnPanelCreated, new Filter(Resources_Language.ACTIVATION_RESULT_DEACTIVATED, true, Is_NotCurrentlyActivated));
								break;
						}
					}
				}
				if (sShowPanel != null)
				{
					// Subscribing before Refresh ensures that a completion raised during the
					// refresh is not missed.
					sShowPanel.Collection.RequestItemsCompleted += OnPanelCollectionItemsCompleted;
					sShowPanel.Refresh();
				}
				UserListPanel.Child = sShowPanel;

				// Manage deep activation related handlers
				SubscribeStudentClassCollections();
				RecalculateActivationTotal();
			}
		}

		/// <summary>
		/// Filter predicate: true for any item that is not a key in activatedUsers.
		/// </summary>
		private bool Is_NotCurrentlyActivated(object tag)
		{
			return !activatedUsers.ContainsKey(tag);
		}

		/// <summary>
		/// Drops all earlier student subscriptions, then, only for the class category, subscribes
		/// to each listed class's Students so the total follows late-loading students. Because the
		/// first step unsubscribes, repeated calls after each class-list load do not double the
		/// handlers.
		/// </summary>
		private void SubscribeStudentClassCollections()
		{
			PopulateUserCollectionTypes();

			if (UserCategoryComboBox.SelectedItem != null && (string)UserCategoryComboBox.SelectedItem == Resources_Language.CATEGORY_CLASS)
			{
				CollectionPanel sClassPanel = (CollectionPanel)UserListPanel.Child;
				if (sClassPanel != null)
				{
					foreach (Class sClass in sClassPanel.Collection)
					{
						sClass.Students.RequestItemsCompleted += OnStudentsRequestItemsCompleted;
						loadedUserCollections.Add(sClass.Students);
					}
				}
			}
		}

		/// <summary>
		/// Only unsubscribes and forgets the tracked student collections. It adds nothing.
		/// </summary>
		private void PopulateUserCollectionTypes()
		{
			foreach (IManagedCollection sCollection in loadedUserCollections)
				sCollection.RequestItemsCompleted -= OnStudentsRequestItemsCompleted;
			loadedUserCollections.Clear();
		}

		private void OnStudentsRequestItemsCompleted(object sender, EventArgs args)
		{
			RecalculateActivationTotal();
		}

		/// <summary>
		/// When a panel is recreated for the same item, it takes over the old panel's Selected
		/// state, and the old panel's handler is removed. This keeps ticks across reloads and stops
		/// a discarded panel from triggering recalculation.
		/// </summary>
		private void OnPanelCreated(object sender, PanelCreationArgs args)
		{
			ISelectPanel sOldPanel = ((ISelectPanel)loadedSelectPanels[args.Panel.DataContext]);
			if (sOldPanel != null)
			{
				((ISelectPanel)args.Panel).Selected = sOldPanel.Selected;
				sOldPanel.SelectedChanged -= OnPanelSelectedChanged;
			}
			loadedSelectPanels[args.Panel.DataContext] = args.Panel;
			((ISelectPanel)args.Panel).AllowSelectionHandler = new AllowSelectionHandler(Is_CurrentlyActivated);
			((ISelectPanel)args.Panel).SelectedChanged += OnPanelSelectedChanged;
		}

		private void OnPanelCollectionItemsCompleted(object sender, EventArgs args)
		{
			SubscribeStudentClassCollections();
			RecalculateActivationTotal();
		}

		private void OnPanelSelectedChanged(object sender, EventArgs args)
		{
			RecalculateActivationTotal();
		}

		/// <summary>
		/// Counts distinct users that are selected and not yet activated, keyed by ID so that a
		/// student in two selected classes counts once. For example, a selected class with students
		/// A (activated), B and C, plus a selected non-activated user D, gives {B, C, D}: a total
		/// of 3 and an enabled button.
		/// </summary>
		private void RecalculateActivationTotal()
		{
			// Determine how many seats will be taken up by this activation so the
			// activate button can be disabled if too many seats are required
			Hashtable sActivationIDs = new Hashtable();
			CollectionPanel sUserPanel = (CollectionPanel)UserListPanel.Child;
			if (sUserPanel != null)
			{
				foreach (object o in sUserPanel.Collection)
				{
					ISelectPanel sPanel = (ISelectPanel)loadedSelectPanels[o];
					// A class is counted through its students only when its own panel is selected.
					// An item without a panel yet counts as unselected.
					if (o is Class)
					{
						// If this is a class panel, check each student instead
						if (sPanel != null && sPanel.Selected)
						{
							foreach (User sStudent in ((Class)o).Students)
							{
								if (activatedUsers[sStudent] == null)
									sActivationIDs[sStudent.ID] = sStudent;
							}
						}
					}
					else
					{
						if (activatedUsers[o] == null)
							if (sPanel != null && sPanel.Selected)
								sActivationIDs[((User)o).ID] = o;
					}
				}
			}
			int sTotal = sActivationIDs.Count;
			ActivationSeatsTotalTextBlock.Text = sTotal.ToString();
			// A total of 0 disables Activate. The seat limit is checked only when Activate is
			// clicked.
			ActivateButton.IsEnabled = sTotal > 0;
		}

		/// <summary>
		/// Removes the handler added in OnDataContextChanged, so the license's collection no longer
		/// calls back into this window.
		/// </summary>
		private void OnOwnerDataContextChanged(object sender, EventArgs args)
		{
			License license = (License)DataContext;
			license.ActivatedUsers.RequestItemsCompleted -= OnActivatedUsersRequestItemsCompleted;
		}

		private void OnActivateClicked(object sender, RoutedEventArgs args)
		{
			License license = (License)DataContext;
			// Compares the displayed total with the seats left. For example, 5 selected against 3
			// remaining shows the warning and keeps the dialog open with nothing sent.
			if (Convert.ToInt32(ActivationSeatsTotalTextBlock.Text) > license.ActivationsRemaining)
			{
				System.Windows.Forms.MessageBox.Show(Resources_Language.INFO_SEATSREMAININGLESSTHANYOUHAVESELECTED, Resources_Language.TITLE_INFORMATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
			}
			else
			{
				Command command = new Command();
				command.CommandType = CommandType.ManageLicenseActivations;
				command.Critical = true;
				command.SetParamByName(Resources_PortalObjects.LICENSE_ID, license.ID.ToString());

				// Get activation user IDs
				Hashtable sActivationIDs = new Hashtable();
				CollectionPanel sUserPanel = (CollectionPanel)UserListPanel.Child;
				if (sUserPanel != null)
				{
					foreach (object o in sUserPanel.Collection)
					{
						ISelectPanel sPanel = (ISelectPanel)loadedSelectPanels[o];
						if (o is Class)
						{
							// If this is a class panel, check each student instead
							if (sPanel != null && sPanel.Selected)
							{
								foreach (User sStudent in ((Class)o).Students)
								{
									if (activatedUsers[sStudent] == null)
										sActivationIDs[sStudent.ID] = sStudent;
								}
							}
						}
						else
						{
							if (activatedUsers[o] == null)
								if (sPanel != null && sPanel.Selected)
									sActivationIDs[((User)o).ID] = o;
						}
					}
				}

				// Attach user IDs for activation
				foreach (User sUser in sActivationIDs.Values)
					command.AddObject(PortalObjectConverter.ToPortalObject(sUser));

				// Monitor command execution and close dialog on success
				CommandMonitor.PeformCommand(Resources_Language.VERB_MANAGINGLICENSEACTIVATIONS, command, new CommandHandler(OnCommandActivateExecuted));
				// The dialog closes as soon as the command is handed to CommandMonitor, before it
				// completes. The outcome is handled only in OnCommandActivateExecuted.
				DialogResult = true;
			}
		}

		/// <summary>
		/// Static, so it needs no window instance. It reloads the license by the ID stored in the
		/// command and invalidates its activated users and its establishment's licenses so both
		/// reload with the new activations. A command that does not succeed leaves them as they
		/// were.
		/// </summary>
		private static void OnCommandActivateExecuted(Command command)
		{
			if (command.Status == CommandStatus.Succeeded)
			{
				License license = License.LoadById(Convert.ToInt32(command.GetParamByName(Resources_PortalObjects.LICENSE_ID)));
				license.ActivatedUsers.Invalidate();
				license.Establishment.Licenses.Invalidate();
			}
		}
		#endregion

		/// <summary>
		/// True when tag is a key of activatedUsers, since stored values are always true and
		/// missing keys give null.
		/// </summary>
		private bool Is_CurrentlyActivated(object tag)
		{
			return activatedUsers[tag] != null;
		}
	}
}
