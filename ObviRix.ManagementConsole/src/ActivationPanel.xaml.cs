/*
 * Shows one product activation, bound as DataContext, with a link for each supplied action. Each
 * link keeps its Action in Tag. Clicking a link calls that action's handler with panelHost as the
 * sender and ActionArgs that pair the action with this activation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalviLin.WCF.PortalService;
using DalviLin.WCF;
using DalviLin.Data;
using DalviLin.Controls;
using Allador.Util;
using DalviLin.Runtime;
using System.Windows.Threading;
using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for ActivationPanel.xaml
	/// </summary>
	public partial class ActivationPanel : UserControl
	{
		
		public ActivationPanel( ProductActivation pa, params Action[] actions )
		{
			InitializeComponent();
			this.DataContext = pa;

			// Null or empty actions add no links, so panelHost ends up collapsed.
			if ( actions != null )
			{
				foreach ( Action action in actions )
				{
					LinkLabel link = new LinkLabel();
					link.Tag = action;
					link.Text = action.Title;
					link.HorizontalAlignment = HorizontalAlignment.Left;
					// NaN width and height let each link size itself to its text.
					link.Width = Double.NaN;
					link.Height = Double.NaN;
					link.Margin = new Thickness( 0, 0, 0, 0 );
					link.Padding = new Thickness( 0, 0, 0, 0 );
					link.Click += delegate( object sender, EventArgs e )
					{
						Action act = (Action)((LinkLabel)sender).Tag;
						// An action without a handler makes its link do nothing.
						if ( act.ActionHandler != null )
							act.ActionHandler( this.panelHost, new ActionArgs( act, pa ) );
					};

					this.panelHost.Children.Add( link );
				}
			}
			this.panelHost.Visibility = this.panelHost.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
