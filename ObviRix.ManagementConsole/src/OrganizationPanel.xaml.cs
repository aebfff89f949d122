/*
 * Builds the panel for one Organization. The panel's name text gets a gold outer glow when the
 * organization is the account selected in ManageAccountLookup. One link is added per action; a
 * click calls that action's handler with the action and the organization. The action area
 * collapses when no actions are given.
 */
using System;
using System.Windows.Controls;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Allador.Util;
using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for OrganizationPanel.xaml
    /// </summary>
    public partial class OrganizationPanel : UserControl
    {
        public OrganizationPanel(Organization o, params Action[] actions)
        {
            InitializeComponent();

            DataContext = o;

            if (ManageAccountLookup.SelectedAccount == o)
            {
                OuterGlowBitmapEffect outerGlowEffect = new OuterGlowBitmapEffect();
                outerGlowEffect.GlowColor = Color.FromRgb(255, 215, 0);
                outerGlowEffect.GlowSize = 15;
                nameText.BitmapEffect = outerGlowEffect;
            }

            // Add the action links
            foreach (Action action in actions)
            {
                LinkLabel link = new LinkLabel();
                link.Tag = action;
                link.Text = action.Title;
                link.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                // NaN leaves the link's width and height unset, so it sizes to its content.
                link.Width = Double.NaN;
                link.Height = Double.NaN;
                link.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                link.Padding = new System.Windows.Thickness(0, 0, 0, 0);
                link.Click += delegate(object sender, EventArgs e)
                {
                    // The action is read back from the clicked link's Tag. Links whose action has
                    // no handler do nothing.
                    Action a = (Action)((LinkLabel)sender).Tag;
                    if (a.ActionHandler != null)
                        a.ActionHandler(this, new ActionArgs(a, o));
                };
                actionPanel.Children.Add(link);
            }

            // Hide the action panel if there are no actions to display
            actionPanel.Visibility = actionPanel.Children.Count > 0 ?
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }
}
