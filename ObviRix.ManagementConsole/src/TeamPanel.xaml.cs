/*
 * Shows one team, bound through DataContext, with a row of link labels, one for each passed
 * action. Clicking a link calls that action's handler with the panel and an ActionArgs carrying
 * the action and the team. ShowManager shows or collapses the name label.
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
    public partial class TeamPanel : System.Windows.Controls.UserControl
    {
        /// <summary> Public constructor. </summary>
        public TeamPanel(Team team, params Action[] actions)
        {
            InitializeComponent();

            this.DataContext = team;

            foreach (Action action in actions)
            {
                // Width and Height set to NaN let each link size to its text; the left margin
                // spaces the links apart.
                LinkLabel product = new LinkLabel();

                product.Tag = action;
                product.Text = action.Title;

                product.HorizontalAlignment = HorizontalAlignment.Left;
                product.Width = double.NaN;
                product.Height = double.NaN;
                product.Margin = new Thickness(10, 0, 0, 0);
                product.Padding = new Thickness(0, 0, 0, 0);
                product.Click += delegate(object source, EventArgs e)
                {
                    // The action is read back from the clicked label's Tag, while team comes from
                    // the constructor argument captured by the delegate.
                    Action sAction = (Action)((LinkLabel)source).Tag;

                    // Actions without a handler still show a link, but clicking it does nothing.
                    if (sAction.ActionHandler != null)
                    {
                        sAction.ActionHandler(this, new ActionArgs(sAction, team));
                    }
                };

                actionList.Children.Add(product);
            }
        }

        /// <summary>
        /// The getter is true only when nameLabel is Visible, so a Hidden label reads as false.
        /// </summary>
        public bool ShowManager
        {
            get
            {
                return nameLabel.Visibility == Visibility.Visible;
            }

            set
            {
                nameLabel.Visibility = value == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
