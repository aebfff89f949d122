/*
 * Binds the panel to a certification and adds one link per action; clicking a link calls that
 * action's handler with the action and the certification.
 */
using DalviLin.Controls;
using DalviLin.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using Allador.Util;

namespace ObviRix.Academic
{
	public partial class CertificationPanel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CertificationPanel"/> class.
		/// </summary>
		/// <param name="cert">The cert.</param>
		/// <param name="actions">The actions.</param>
		public CertificationPanel(Certification cert, params Allador.Util.Action[] actions)
		{
			InitializeComponent();
			this.DataContext = cert;

			foreach (var action in actions)
			{
				var actionLink = new LinkLabel();
				actionLink.Tag = action;
				actionLink.Text = action.Title;
				actionLink.HorizontalAlignment = HorizontalAlignment.Left;
				// NaN sizes the link to fit its text.
				actionLink.Width = double.NaN;
				actionLink.Height = double.NaN;
				actionLink.Margin = new Thickness(10, 0, 0, 0);
				actionLink.Padding = new Thickness(0, 0, 0, 0);
				actionLink.Click += new EventHandler(
					delegate (object sender, EventArgs e) {
						var link = (LinkLabel)sender;
						// The action is read back from the link's Tag.
						var act = (Allador.Util.Action)link.Tag;
						// A click on an action with no handler does nothing.
						if (act.ActionHandler != null)
							act.ActionHandler(this, new ActionArgs(act, cert));
				});
				this.ActionsPanel.Children.Add(actionLink);
			}
		}
	}
}
