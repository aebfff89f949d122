/*
 * Builds a read-only card for one user, bound to the User as data context. The icon glows gold
 * when the user is ManageAccountLookup's selected account. The type, organization and school
 * labels are derived from the user's kind and owner, and one link is added per action. Clicking a
 * link calls that action's handler with this panel and an ActionArgs holding the action and the
 * user. HideAction later collapses links by their displayed title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DalviLin;
using Allador.Util;
using DalviLin.Data;
using DalviLin.Controls;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for UserPanel.xaml
	/// </summary>
	public partial class UserPanel : UserControl
	{
		public UserPanel(User u, params Allador.Util.Action[] actions)
		{
			InitializeComponent();

			DataContext = u;

			if(ManageAccountLookup.SelectedAccount == u)
			{
				OuterGlowBitmapEffect ogbe = new OuterGlowBitmapEffect();
				ogbe.GlowColor = Color.FromRgb(255, 215, 0);
				ogbe.GlowSize = 15;
				selectedIcon.BitmapEffect = ogbe;
			}

			//userTypeComponent
			lblUserType.Text = (u.IsProfessionalUser ? u.Owner == null ? "Professional: Independent" : u.UserTypeString : u.UserTypeString) + " Account";

			// An independent professional shows no organization or school line.
			if(u.IsProfessionalUser && u.Owner == null)
			{
				lblOrg.Visibility = Visibility.Collapsed;
				lblSchool.Visibility = Visibility.Collapsed;
			}
			else
			{
				lblOrg.Visibility = Visibility.Visible;
				lblSchool.Visibility = Visibility.Visible;

				if(u.IsAcademicUser)
				{
					// Without an owner the organization kind comes from the user's own
					// Organization, defaulting to Higher Education when there is none. With an
					// owner, the owner is cast to School and its HigherEd flag decides.
					if(u.Owner == null)
					{
						if(u.AsAcademicUser.Organization == null)
							lblOrg.Text = "Higher Education Organization";
						else
							lblOrg.Text = u.AsAcademicUser.Organization.HigherEd ? "Higher Education Organization" : "K-12 Organization";
					}
					else
						lblOrg.Text = ((School)u.Owner).HigherEd ? "Higher Education Organization" : "K-12 Organization";
				}
				else
					lblOrg.Text = "Business Organization";

				// A business user with no owner, for example, reads "Business Organization" and
				// "Independent".
				lblSchool.Text = u.Owner != null ? u.Owner.Name : "Independent";
			}

			foreach(Allador.Util.Action action in actions)
			{
				LinkLabel actionLink = new LinkLabel();
				// The action rides in Tag so the shared click lambda can read it back from the
				// clicked link.
				actionLink.Tag = action;
				actionLink.Text = action.Title;
				actionLink.HorizontalAlignment = HorizontalAlignment.Left;
				// NaN width and height let each link size to its text.
				actionLink.Width = double.NaN;
				actionLink.Height = double.NaN;
				actionLink.Margin = new Thickness(0, 0, 0, 0);
				actionLink.Padding = new Thickness(0, 0, 0, 0);
				actionLink.Click += (a, b) =>
				{
					Allador.Util.Action actor = (Allador.Util.Action)(a as LinkLabel).Tag;
					// An action without a handler shows a link that does nothing when clicked.
					if(actor.ActionHandler != null)
						actor.ActionHandler(this, new Allador.Util.ActionArgs(actor, u));
				};
				actionsPanel.Children.Add(actionLink);
			}
			// The panel collapses when no actions were passed.
			actionsPanel.Visibility = actionsPanel.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		public void HideAction(string action)
		{
			// Matching is on the displayed title, so every link with that title is hidden, and an
			// unknown title hides nothing.
			foreach(LinkLabel a in actionsPanel.Children)
			{
				if(a.Text == action)
					a.Visibility = Visibility.Collapsed;
			}
		}

	}
}
