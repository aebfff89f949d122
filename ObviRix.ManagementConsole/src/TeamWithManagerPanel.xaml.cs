/*
 * Shows one team with its actions as link labels, like TeamPanel but with the spacing on the right
 * of each link and no ShowManager switch. Clicking a link calls that action's handler with the
 * panel and an ActionArgs holding the action and the team.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Allador.Util;

using DalviLin.Data;
using DalviLin.Controls;

using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
    public partial class TeamWithManagerPanel : System.Windows.Controls.UserControl
    {
        /// <summary> Public constructor. </summary>
        public TeamWithManagerPanel(Team team, params Action[] actions)
        {
            InitializeComponent();

            this.DataContext = team;

            foreach (Action action in actions)
            {
                LinkLabel product = new LinkLabel();

                product.Tag = action;
                product.Text = action.Title;

                product.HorizontalAlignment = HorizontalAlignment.Left;
                product.Width = double.NaN;
                product.Height = double.NaN;
                // The right margin keeps 10 units between each link and the next.
                product.Margin = new Thickness(0, 0, 10, 0);
                product.Padding = new Thickness(0, 0, 0, 0);
                product.Click += delegate(object source, EventArgs e)
                {
                    Action sAction = (Action)((LinkLabel)source).Tag;

                    // Actions without a handler render as links that do nothing when clicked.
                    if(sAction.ActionHandler != null)
                    {
                        sAction.ActionHandler(this, new ActionArgs(sAction, team));
                    }
                };

                actionList.Children.Add(product);
            }
        }
    }
}
