/*
 * Window listing a user's product activations; the add button and the deassign action appear only
 * when the current user's type is None. Whenever listPanelHost's DataContext changes, a new
 * CollectionPanel is built from that user's activations, with ActivationPanel as the item type,
 * and then refreshed. Deassigning queues a critical command carrying the user ID and the
 * activation's CDId, and its completion refreshes the panel, as does a true result from the
 * AddActivations dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Data;
using DalviLin.Controls;
using Allador.Util;
using DalviLin.WCF.PortalService;
using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for Activations.xaml
	/// </summary>
	public partial class Activations : Window
	{
		public Activations( User user )
		{
			InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, this.Image_IconColor);

			this.DataContext = user;

			this.addButton.Visibility = User.Current.UserType == UserType.None ? Visibility.Visible : Visibility.Collapsed;

		}

		void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void contentPanelHost_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The cast assumes listPanelHost's DataContext is a User and throws otherwise.
			User user = (User)this.listPanelHost.DataContext;

			CollectionPanel panel = new CollectionPanel( user.Activations, typeof( ActivationPanel ),
									User.Current.UserType == UserType.None ? new Action[] { new Action( T.U(26), new ActionHandler(OnDeassignSerial)) } : null );
			panel.Refresh();
			this.listPanelHost.Child = panel;
		}

		void OnDeassignSerial( object sender, ActionArgs args )
		{
			User user = (User)this.listPanelHost.DataContext;

			Command c = new Command();
			c.Priority = CommandPriority.CriticalActionByUser;
			c.Critical = true;
			c.CommandType = CommandType.DeassignSerial;
			c.SetParamByName( T.U(27), user.ID.ToString() );
			// args.DataContext is the ProductActivation that ActivationPanel passed to the clicked
			// link.
			c.SetParamByName( T.U(28), ((ProductActivation)args.DataContext).CDId.ToString() );
			DataClientQueue.Add( c, new CommandHandler( OnDeassignSerialComplete ) );
		}

		/// <summary>
		/// Refreshes whatever status the command finished with.
		/// </summary>
		void OnDeassignSerialComplete( Command c )
		{
			((CollectionPanel)this.listPanelHost.Child).Refresh();
		}

		private void addButton_Click(object sender, RoutedEventArgs e)
		{
			User user = (User)this.listPanelHost.DataContext;
			AddActivations aa = new AddActivations(user);
			bool? res = aa.ShowDialog();
			// Only an explicit true result refreshes; false or no value leaves the list unchanged.
			if ( res.HasValue && res.Value == true )
				((CollectionPanel)this.listPanelHost.Child).Refresh();
		}
	}
}
