/*
 * A WPF control lists the current user's inbox and sent messages, with a detail panel for the
 * selected one. MakeVisible fills both lists from User.Current, starts a one-second timer and
 * subscribes to the rebuild events, and MakeInvisible stops the timer and unsubscribes. Rebuild
 * events are marshalled to the UI thread, where the lists are cleared and refilled. Remembered
 * selections let the LayoutUpdated handlers select the same objects again after a refill. Each
 * timer tick marks an inbox message opened once it has stayed selected across two ticks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Data;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using DalviLin.Runtime;

namespace ObviRix
{
	/// <summary>
	/// Interaction logic for MessagesCtrl.xaml
	/// </summary>

	public partial class MessagesCtrl : UserControl, IClosableControl, IVisibilityTransition, IDisposable
	{
		/// <summary>
		/// System.Threading.Timer created lazily by SetRefreshTimer; its callback runs on a
		/// thread-pool thread.
		/// </summary>
		Timer RefreshTimer = null;
		bool IsDisposed = false;

		/// <summary>
		/// Inbox selection seen at the previous tick, compared at the next one by
		/// UpdateLastOpenedInbox.
		/// </summary>
		object LastInboxMessage = null;
		/// <summary>
		/// Last non-null selections, restored after a refill only if Items.Contains finds the
		/// stored object among the new items.
		/// </summary>
		object InboxSelection = null;
		object SentSelection = null;

		public MessagesCtrl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Example: tick 1 sees message A selected and stores it; tick 2 still sees A, so A.Opened
		/// becomes true. Switching to the sent tab resets the stored message, so the count starts
		/// over.
		/// </summary>
		private void UpdateLastOpenedInbox()
		{
			if (MailboxTabs.SelectedItem == InboxTab)
			{
				if (InboxList.SelectedItem == LastInboxMessage)
				{
					if (LastInboxMessage != null && !((Message)LastInboxMessage).Opened)
						((Message)LastInboxMessage).Opened = true;
				}
				LastInboxMessage = InboxList.SelectedItem;
			}
			else
				LastInboxMessage = null;
		}

		void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			CurrentUserText.DataContext = User.Current;		
		}

		/// <summary>
		/// Clearing Items also clears the selection, which is why InboxSelection is kept
		/// separately.
		/// </summary>
		private void RepopulateInbox()
		{
			InboxList.Items.Clear();
			foreach (Message msg in User.Current.InboxMessages)
				InboxList.Items.Add(msg);
		}

		private void RepopulateSentItems()
		{
			SentList.Items.Clear();
			foreach (Message msg in User.Current.SentMessages)
				SentList.Items.Add(msg);
		}

		/// <summary>
		/// BeginInvoke queues the refill on the control's UI thread and returns without waiting, so
		/// this works whichever thread raises the event.
		/// </summary>
		void Current_InboxRebuilt(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(this.DoInboxRepopulation));
		}

		void Current_SentMessagesRebuilt(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(this.DoSentMessagesRepopulation));
		}


		/// <summary>
		/// Null selections are not recorded, so a selection cleared by a refill does not erase the
		/// remembered item.
		/// </summary>
		private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (MailboxTabs.SelectedItem == InboxTab)
				DetailPanel.DataContext = InboxList.SelectedItem;
			else
				DetailPanel.DataContext = SentList.SelectedItem;

			if (InboxList.SelectedItem != null)
				InboxSelection = InboxList.SelectedItem;
			if (SentList.SelectedItem != null)
				SentSelection = SentList.SelectedItem;
		}


		private void Create_Click(object sender, RoutedEventArgs e)
		{
			SendMessage wnd = new SendMessage();
			wnd.ShowDialog();
		}

		/// <summary>
		/// A dueTime and period of -1 (Timeout.Infinite) pause the timer without disposing it, so
		/// MakeVisible can restart it with Change; 1000, 1000 gives a first tick after one second
		/// and then one every second.
		/// </summary>
		private void SetRefreshTimer(int dueTime, int period)
		{
			if (RefreshTimer == null)
				RefreshTimer = new Timer(new TimerCallback(this.DoRefresh), null, dueTime, period);
			else
				RefreshTimer.Change(dueTime, period);
		}

		/// <summary>
		/// LayoutUpdated fires after each layout pass, so the remembered item is selected again
		/// soon after a refill.
		/// </summary>
		void inbox_LayoutUpdated(object sender, EventArgs e)
		{
			if (InboxList.SelectedItem == null && InboxSelection != null && InboxList.Items.Contains(InboxSelection))
				InboxList.SelectedItem = InboxSelection;
		}

		void sentItems_LayoutUpdated(object sender, EventArgs e)
		{
			if (SentList.SelectedItem == null && SentSelection != null && SentList.Items.Contains(SentSelection))
				SentList.SelectedItem = SentSelection;
		}

		public void MakeVisible()
		{
			((Storyboard)this.Resources["sbShow"]).Begin(this);

			// Lists are filled right before subscribing, so the control starts from current data
			// before it reacts to rebuilds.
			SetRefreshTimer(1000, 1000);
			RepopulateInbox();
			RepopulateSentItems();
			SubscribeEvents();
		}

		public void MakeInvisible()
		{
			((Storyboard)this.Resources["sbHide"]).Begin(this);

			// Unsubscribing stops a hidden control from refilling its lists.
			SetRefreshTimer(-1, -1);
			UnsubscribeEvents();
		}

		~MessagesCtrl()
		{
			Dispose();
		}

		/// <summary>
		/// IsDisposed keeps the timer from being disposed twice when both Dispose and the finalizer
		/// run.
		/// </summary>
		public void Dispose()
		{
			if (!IsDisposed)
				if (RefreshTimer != null)
					RefreshTimer.Dispose();
			IsDisposed = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The panel is shown only for a Message, and Reply only for messages not sent by the
		/// current user. Example: a user whose owner is a School with HigherEd set, reading a
		/// message from another owner's user, sees "Drop a line to our admin staff at your
		/// Institution".
		/// </summary>
		private void infoExpander_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			DetailPanel.Visibility = DetailPanel.DataContext is Message ? Visibility.Visible : Visibility.Collapsed;

			Message selectedMessage = DetailPanel.DataContext as Message;
			if (selectedMessage != null && selectedMessage.FromUserGuid != User.Current.ID)
			{
				ReplyButton.Visibility = Visibility.Visible;

				if (selectedMessage.FromUser != null)
				{
					string replyText;

					if (selectedMessage.FromUser.UserType == UserType.AdministratorUser)
						replyText = "Message from our Support team";
					else if (User.Current.OwnerGuid != Guid.Empty && selectedMessage.FromUser.OwnerGuid != User.Current.OwnerGuid)
						replyText = string.Format("Drop a line to our admin staff at your {0}",
							(User.Current.Owner is School) ? (((School)User.Current.Owner).HigherEd ? "Institution" : "School") : "Organization");
					else if (User.Current.OwnerGuid != Guid.Empty)
						replyText = string.Format("Drop a line to {0} at your {1}",
							selectedMessage.FromUser.UserTypeString,
							(User.Current.Owner is School) ? (((School)User.Current.Owner).HigherEd ? "Institution" : "School") : "Organization");
					else
					{
						// Reached only when the current user has no owner.
						if (User.Current.UserType == UserType.AdministratorUser && selectedMessage.FromUser.Owner != null)
							replyText = string.Format("Drop a line to {0} at {1}",
							selectedMessage.FromUser.UserTypeString,
							selectedMessage.FromUser.Owner.Name);
						else
							replyText = string.Format("Drop a line to our {0}", selectedMessage.FromUser.UserTypeString);
					}

					SenderText.Text = replyText;
					SenderText.Visibility = Visibility.Visible;
				}
			}
			else
			{
				ReplyButton.Visibility = Visibility.Collapsed;
				SenderText.Visibility = Visibility.Collapsed;
			}
		}

		private void Reply_Click(object sender, RoutedEventArgs e)
		{
			if (DetailPanel.DataContext != null)
			{
				SendMessage wnd = new SendMessage(DetailPanel.DataContext as Message, SendMessage.Mode.Reply);
				wnd.ShowDialog();
			}
		}

		private void SubscribeEvents()
		{
			User.Current.InboxRebuilt += new EventHandler(Current_InboxRebuilt);
			User.Current.SentMessagesRebuilt += new EventHandler(Current_SentMessagesRebuilt);						
		}

		/// <summary>
		/// Any exception from unsubscribing is swallowed and true is always returned, so closing is
		/// never refused.
		/// </summary>
		public bool Close()
		{
			try
			{
				UnsubscribeEvents();
			}
			catch (Exception) { }
			return true;
		}

		/// <summary>
		/// A new EventHandler over the same instance method equals the one added in
		/// SubscribeEvents, since delegate equality compares target and method.
		/// </summary>
		private void UnsubscribeEvents()
		{
			User.Current.InboxRebuilt -= new EventHandler(Current_InboxRebuilt);
			User.Current.SentMessagesRebuilt -= new EventHandler(Current_SentMessagesRebuilt);
		}

		/// <summary>
		/// Both caches are invalidated and then prepared between BeginUpdate and EndUpdate; the
		/// finally makes sure EndUpdate runs even if Prepare throws.
		/// </summary>
		private void popup_Opened(object sender, EventArgs e)
		{
			User.Current.InboxMessages.Invalidate();
			User.Current.SentMessages.Invalidate();
			DalviLin.Data.DataClientQueue.BeginUpdate();
			try
			{
				User.Current.InboxMessages.Prepare();
				User.Current.SentMessages.Prepare();
			}
			finally
			{
				DalviLin.Data.DataClientQueue.EndUpdate();
			}
		}

		/// <summary>
		/// The cast throws if the panel holds something other than a Message.
		/// </summary>
		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			if (DetailPanel.DataContext != null)
			{
				Message message = (Message)DetailPanel.DataContext;

				DalviLin.WCF.PortalService.Command command = new DalviLin.WCF.PortalService.Command();
				command.Priority = DalviLin.WCF.PortalService.CommandPriority.Normal;
				command.Critical = true;
				command.SetParamByName("messageGuid", message.ID.ToString());
				// Inbox deletion also sends the user's id, and afterwards only the list on the
				// active tab is invalidated and prepared again.
				if (MailboxTabs.SelectedItem == InboxTab)
				{
					command.CommandType = DalviLin.WCF.PortalService.CommandType.DeleteInboxMessage;
					command.SetParamByName("userGuid", User.Current.ID.ToString());
				}
				else
					command.CommandType = DalviLin.WCF.PortalService.CommandType.DeleteSentMessage;

				DataClientQueue.Add(command);

				if (MailboxTabs.SelectedItem == InboxTab)
				{
					User.Current.InboxMessages.Invalidate();
					User.Current.InboxMessages.Prepare();
				}
				else
				{
					User.Current.SentMessages.Invalidate();
					User.Current.SentMessages.Prepare();
				}
			}
		}

		private void Forward_Click(object sender, RoutedEventArgs e)
		{
			if (DetailPanel.DataContext != null)
			{
				SendMessage wnd = new SendMessage(DetailPanel.DataContext as Message, SendMessage.Mode.Forward);
				wnd.ShowDialog();
			}
		}

		/// <summary>
		/// Right after the refill the inbox selection has been cleared, so the panel is reset until
		/// a selection is made again.
		/// </summary>
		private void DoInboxRepopulation()
		{
			RepopulateInbox();
			if (MailboxTabs.SelectedItem == InboxTab)
				DetailPanel.DataContext = InboxList.SelectedItem;
		}

		private void DoSentMessagesRepopulation()
		{
			RepopulateSentItems();
			if (MailboxTabs.SelectedItem != InboxTab)
				DetailPanel.DataContext = SentList.SelectedItem;
		}

		private void DoRefresh(object state)
		{
			// Invoke blocks the timer thread until UpdateLastOpenedInbox has run on the UI thread,
			// which owns the list controls it reads.
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(this.UpdateLastOpenedInbox));
		}
	}
}
