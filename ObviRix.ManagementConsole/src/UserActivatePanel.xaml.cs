/*
 * Shows one user as a selectable row whose data context is the User. Checkbox state is exposed
 * through Selected. Assigning AllowSelectionHandler immediately asks it whether this user may be
 * selected and starts the RequestAttn or UnRequestAttn storyboard from the answer. Clicking the
 * checkbox raises SelectedChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalviLin;
using DalviLin.Data;
using DalviLin.Controls;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for UserActivatePanel.xaml
	/// </summary>
	public partial class UserActivatePanel : UserControl, ISelectPanel
	{
		public UserActivatePanel(User u, params Allador.Util.Action[] actions)
		{
			InitializeComponent();
			DataContext = u;
			// A professional user with no owner reads "Professional: Independent Account"; every
			// other user reads its UserTypeString followed by " Account".
			lblUserType.Text = (u.IsProfessionalUser ? u.Owner == null ? "Professional: Independent" : u.UserTypeString : u.UserTypeString) + " Account";
		}

		public bool Selected
		{
			get
			{
				// An indeterminate (null) checkbox counts as not selected.
				return ckSelect.IsChecked.HasValue && ckSelect.IsChecked.Value;
			}
			set
			{
				ckSelect.IsChecked = value;
			}
		}

		AllowSelectionHandler allowSelectionHandler;
		public AllowSelectionHandler AllowSelectionHandler
		{
			get
			{
				return allowSelectionHandler;
			}
			set
			{
				allowSelectionHandler = value;
				// The handler is invoked the moment it is assigned, so the value assigned must not
				// be null.
				if(!allowSelectionHandler(DataContext))
					((Storyboard)Resources["UnRequestAttn"]).Begin(this);
				else
					((Storyboard)Resources["RequestAttn"]).Begin(this);
			}
		}

		EventHandler selectedChanged;
		public event EventHandler SelectedChanged
		{
			add { selectedChanged = (EventHandler)Delegate.Combine(selectedChanged, value); }
			remove { selectedChanged = (EventHandler)Delegate.Remove(selectedChanged, value); }
		}

		private void Check_Click(object sender, RoutedEventArgs e)
		{
			// Only a user click raises this, because setting IsChecked through Selected does not
			// fire Click.
			if(selectedChanged != null)
				selectedChanged(this, new EventArgs());
		}
	}
}
