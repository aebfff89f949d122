/*
 * Shows a modal user search dialog; DoFindUser and DoFindUserWithAdmins differ only in the
 * allowAdmin flag they pass to the constructor. Every result gets one select action that stores it
 * as a User and closes the dialog with true, and the static method returns that user. Cancelling
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
	// The labels these dialogs show are plain texts of Strings.
	using T = Strings;

	public partial class FindUser : Window
	{
		User m_result;

		public static User DoFindUser()
		{
			var dlg = new FindUser(false);
			if (dlg.ShowDialog() == true) return dlg.m_result;
			return null;
		}

		public static User DoFindUserWithAdmins()
		{
			var dlg = new FindUser(true);
			if (dlg.ShowDialog() == true) return dlg.m_result;
			return null;
		}

		public FindUser(bool allowAdmin)
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			WindowUtils.FixBorderlessWindow(this, 28, true, null, null, m_minimizeButton);

			// Only with allowAdmin does the lookup offer the ADMIN_USERNAME search type, in
			// addition to username, full name and e-mail address.
			if (allowAdmin)
				this.m_lookupCtl.SetSearchTypes(T.USERNAME, T.FULL_NAME, T.EMAIL_ADDRESS, T.ADMIN_USERNAME);
			else
				this.m_lookupCtl.SetSearchTypes(T.USERNAME, T.FULL_NAME, T.EMAIL_ADDRESS);
			this.m_lookupCtl.GenerateActionsHandler = new GenerateActionsHandler(this.GenerateActions);
		}

		private Action[] GenerateActions(object dataContext)
		{
			var actions = new List<Action>();
			actions.Add(new Action(T.SELECT_THIS_USER, this.Action_Select_OnAction));
			return actions.ToArray();
		}

		private void Action_Select_OnAction(object sender, ActionArgs e)
		{
			// A data context that is not a User gives a null result even though DialogResult is
			// true.
			m_result = e.DataContext as User;
			this.DialogResult = true;
		}

		private void OnClickCancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
