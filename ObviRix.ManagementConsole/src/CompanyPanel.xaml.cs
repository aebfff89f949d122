/*
 * Shows one company as a panel bound to its Company object. The name gets a gold glow when the
 * company is the account selected in ManageAccountLookup. Each supplied action becomes a link that
 * calls the action's handler with this company. While the panel is loaded it listens for property
 * changes on the company and refreshes the address text on the panel's dispatcher; unloading
 * detaches that listener.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Allador.Util;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using GlobalCommon;
using Action = Allador.Util.Action;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MessageBox = System.Windows.MessageBox;
using ToolTip = System.Windows.Controls.ToolTip;

namespace ObviRix.ManagementConsole
{
	public partial class CompanyPanel :UserControl
	{
		internal readonly Company company;

		/// <summary>
		/// An empty actions array is allowed; the actions panel is then collapsed.
		/// </summary>
		public CompanyPanel(Company c, params Action[] actions)
		{
			InitializeComponent();

      this.company = c;

      this.DataContext = c;
			if (ManageAccountLookup.SelectedAccount == c)
			{
				OuterGlowBitmapEffect glow = new OuterGlowBitmapEffect();
				glow.GlowColor = Color.FromRgb(255, 215, 0);
				glow.GlowSize = 15;
				this.nameText.BitmapEffect = glow;
			}

			this.Loaded += delegate
			{
				// Removing before adding keeps exactly one subscription when Loaded fires more
				// than once, as it does when the panel is taken out of the visual tree and put
				// back.
				this.company.PropertyChanged -= new PropertyChangedEventHandler(this.OnCompanyPropertyChanged);
				this.company.PropertyChanged += new PropertyChangedEventHandler(this.OnCompanyPropertyChanged);
				this.UpdateAddress();
			};
			this.Unloaded += delegate
			{
				this.company.PropertyChanged -= new PropertyChangedEventHandler(this.OnCompanyPropertyChanged);
			};
      // Filling the address here means the text is present before the panel is first loaded.
      this.UpdateAddress();

      foreach (Action a in actions)
      {
        LinkLabel ll = new LinkLabel();
        ll.Tag = a;
        ll.Text = a.Title;
        ll.HorizontalAlignment = HorizontalAlignment.Left;
        ll.Width = Double.NaN;
        ll.Height = Double.NaN;
        ll.Margin = new Thickness(0, 0, 0, 0);
        ll.Padding = new Thickness(0, 0, 0, 0);
        ll.Click += delegate(object sender, EventArgs e)
                    {
                      // The action comes back from the link's Tag, and an action whose
                      // ActionHandler is null makes its link do nothing.
                      Action action = (Action) ((LinkLabel) sender).Tag;
                      if (action.ActionHandler != null)
                        action.ActionHandler(this, new ActionArgs(action, c));
                    };
        this.actionsPanel.Children.Add(ll);
      }

      this.actionsPanel.Visibility = actionsPanel.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		~CompanyPanel()
		{
			// The handler is hooked while the panel is loaded and unhooked when it unloads; this
			// removes it again in case it is still attached.
			this.company.PropertyChanged -= new PropertyChangedEventHandler(this.OnCompanyPropertyChanged);
		}

    private void UpdateAddress()
    {
			try
			{
				// This reads the DataContext rather than the company field; any failure in the
				// cast or the format is swallowed, so the address text keeps its previous value.
				Company c = (Company)this.DataContext;				
				this.addressText.Text = string.Format(T.U(585), c.Address, c.City, c.State, c.Zip);
			}
			catch { }
    }

		private void OnCompanyPropertyChanged(object sender, PropertyChangedEventArgs args)
		{			
			// Any property change queues a refresh, not only address changes, and BeginInvoke runs
			// UpdateAddress on this panel's dispatcher thread.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(this.UpdateAddress));
		}

  }
}
