/*
 * Shows a modal search dialog whose lookup control offers school and company search types. Each
 * school, company or organization it finds gets a select action. Choosing that action stores the
 * item and closes the dialog with true, and DoFindEstablishment then returns the stored item.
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

	public partial class FindEstablishment : Window
	{
		IID m_result;

		public static IID DoFindEstablishment()
		{
			var dlg = new FindEstablishment();
			// ShowDialog returns true only after the select action sets DialogResult; cancelling
			// or closing the window returns null.
			if (dlg.ShowDialog() == true) return dlg.m_result;
			return null;
		}

		public FindEstablishment()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			WindowUtils.FixBorderlessWindow(this, 28, true, null, null, m_minimizeButton);

			this.m_lookupCtl.SetSearchTypes(T.MY_SCHOOL, T.ANY_SCHOOL, T.COMPANY);
			this.m_lookupCtl.GenerateActionsHandler = new GenerateActionsHandler(this.GenerateActions);
		}

		private Action[] GenerateActions(object dataContext)
		{
			var actions = new List<Action>();

			string type = null;
			// School is tested first, so a higher-ed school is labelled as a college. Any other
			// type gets no label and so no action, which leaves an empty array.
			if (dataContext is School) type = (dataContext as School).HigherEd ? T.COLLEGE : T.SCHOOL;
			else if (dataContext is Company) type = T.COMPANY;
			else if (dataContext is Organization) type = T.ORGANIZATION;

			if (type != null) actions.Add(new Action(T.SELECT_THIS + type, this.Action_Select_OnAction));

			return actions.ToArray();
		}

		private void Action_Select_OnAction(object sender, ActionArgs e)
		{
			// A data context that is not an IID leaves the result null even though the dialog
			// still closes with true.
			m_result = e.DataContext as IID;
			this.DialogResult = true;
		}

		private void OnClickCancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
