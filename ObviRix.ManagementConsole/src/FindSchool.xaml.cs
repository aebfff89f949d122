/*
 * Shows a modal search dialog limited to the MY_SCHOOL search type. Every result gets one select
 * action, which stores it as a School and closes with true so DoFindSchool returns it; cancelling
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

	public partial class FindSchool : Window
	{
		School m_result;

		public static School DoFindSchool()
		{
			var dlg = new FindSchool();
			if (dlg.ShowDialog() == true) return dlg.m_result;
			return null;
		}

		public FindSchool()
		{
			// InitializeComponent creates the named XAML elements, so it must run before
			// m_lookupCtl and m_minimizeButton are used.
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			WindowUtils.FixBorderlessWindow(this, 28, true, null, null, m_minimizeButton);

			this.m_lookupCtl.SetSearchTypes(T.MY_SCHOOL);
			this.m_lookupCtl.GenerateActionsHandler = new GenerateActionsHandler(this.GenerateActions);
		}

		private Action[] GenerateActions(object dataContext)
		{
			var actions = new List<Action>();
			actions.Add(new Action(T.SELECT_THIS_SCHOOL, this.Action_Select_OnAction));
			return actions.ToArray();
		}

		private void Action_Select_OnAction(object sender, ActionArgs e)
		{
			// A data context that is not a School leaves the result null even though the dialog
			// closes with true.
			m_result = e.DataContext as School;
			this.DialogResult = true;
		}

		private void OnClickCancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
