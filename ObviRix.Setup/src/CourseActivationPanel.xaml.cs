/*
 * Builds a panel bound to one product activation and adds one link for each supplied action.
 * Clicking a link calls that action's handler with this panel and the same activation. The actions
 * area collapses when no actions are given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using Allador.Util;
using Action = Allador.Util.Action;

namespace ObviRix.Setup {
    /// <summary>
    /// The update panel for a product
    /// </summary>
    public partial class CourseActivationPanel : UserControl {
        public CourseActivationPanel(ProductActivation pa, params Action[] actions)
        {
            InitializeComponent();
			DataContext = pa;	// IMPORTANT

            foreach (Action action in actions)
            {
                // Create the reinstall link
                LinkLabel linkReinstallCoordinator = new LinkLabel
                {
                    Tag = action,
                    Text = action.Title,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Width = double.NaN,
                    Height = double.NaN,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0)
                };

                linkReinstallCoordinator.Click += delegate(object sender, EventArgs e)
                {
                    // Reading the action back from the clicked link's Tag ties each link to its
                    // own action, whatever the loop variable holds.
                    Action activeAction = (Action)((LinkLabel)sender).Tag;

                    // An action without a handler still shows a link, but clicking it does
                    // nothing.
                    if (activeAction.ActionHandler != null)
                        activeAction.ActionHandler(this, new ActionArgs(activeAction, pa));
                };

                ActionsPanel.Children.Add(linkReinstallCoordinator);
            }

            // With no actions, for example new CourseActivationPanel(pa), no links exist and the
            // area is collapsed.
            ActionsPanel.Visibility = ActionsPanel.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        } 
    }
}
