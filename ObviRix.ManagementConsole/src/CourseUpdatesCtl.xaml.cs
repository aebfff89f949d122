/*
 * Shows the course updates for one establishment and sends edited effective dates back to the
 * server. Refresh, a selection change or a new DataContext calls DataReload, which queues a
 * GetCourseUpdates command with the establishment ID. The reply is handled on the Dispatcher,
 * where one CourseUpdatePanel is built for each returned object that matches a local product. The
 * establishment comes from DataContext when that is an Establishment, and from the combo box
 * otherwise. Saving turns the panels into text and queues SetCourseUpdates, and its callback
 * clears each panel's NeedApply flag.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;

using DalviLin.Runtime;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;

using GlobalCommon;
using DalviLin.WCF;

namespace ObviRix.ManagementConsole
{
	public partial class CourseUpdatesCtl : System.Windows.Controls.UserControl, IDataControl
	{
		public CourseUpdatesCtl()
		{
			InitializeComponent();
		}

		public void Refresh()
		{
			Refresh(null);
		}
		public void Refresh(object scrollIntoViewItem)
		{
			// With no item given, Refresh() selects the last establishment stored as the console
			// default.
			if (scrollIntoViewItem == null)
				scrollIntoViewItem = ManagementConsole.DefaultEstablishment;

			if (scrollIntoViewItem is User && ((User)scrollIntoViewItem).IsAcademicUser && ((User)scrollIntoViewItem).AsAcademicUser.School != null)
			{
				// Tag keeps the school so that Init can select it later if the selection is still
				// empty.
				cbEstablishment.Tag = ((User)scrollIntoViewItem).AsAcademicUser.School;
				cbEstablishment.SelectedItem = ((User)scrollIntoViewItem).AsAcademicUser.School;
			}
			else if (scrollIntoViewItem is School)
			{
				cbEstablishment.Tag = scrollIntoViewItem;
				cbEstablishment.SelectedItem = scrollIntoViewItem;
			}

			// Passing true forces a request even when the control is hidden or the establishment
			// has not changed.
			DataReload(true);
		}

		private void Init()
		{
			// Init only fills an empty selection, and it prefers the Tag set by Refresh over the
			// first item.
			if (cbEstablishment.SelectedItem == null && cbEstablishment.Items.Count > 0)
			{
				cbEstablishment.SelectedItem = cbEstablishment.Tag ?? cbEstablishment.Items[0];
				DataReload(false);
			}
		}

		private void Control_Loaded(object sender, EventArgs e)
		{
			Init();
		}

		private void cbEstablishment_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (IsVisible)
				DataReload(false);

			// The default is stored only while the combo box is shown, which is when DataContext
			// is an Organization.
			if (cbEstablishment.IsVisible && cbEstablishment.SelectedItem != null)
				ManagementConsole.DefaultEstablishment = cbEstablishment.SelectedItem as Establishment;
		}

		/// <summary>
		/// Holds the establishment of the last queued request, or null, so that repeated selections
		/// of the same one send no duplicate request.
		/// </summary>
		private Establishment cachedResourceDef = null;
		private void DataReload(bool reset)
		{
			// A hidden control skips reloading unless reset is true, so the next reset picks up
			// any change made meanwhile.
			if (!IsVisible && !reset)
				return;

			if (reset)
				cachedResourceDef = null;

			Establishment establishment = DataContext as Establishment ?? (Establishment)cbEstablishment.SelectedItem;
			if (establishment != cachedResourceDef)
			{
				if (establishment != null)
				{
					// Old panels are cleared at once, so a failed or slow request never leaves the
					// previous establishment's updates on screen.
					spUpdates.Children.Clear();

					Command ctmp = new Command() { CommandType = CommandType.GetCourseUpdates, Critical = false };
					ctmp.SetParamByName("id", establishment.ID.ToString());

					DataClientQueue.Add(ctmp, new CommandHandler(DataReloadCompleted));
				}
				cachedResourceDef = establishment;
			}
		}

		private void DataReloadCompleted(Command cmd)
		{
			if (cmd.Status == CommandStatus.Completed)
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
				{
					Product[] products = Product.LoadAllProducts();
					spUpdates.Children.Clear();
					// Each object is matched case-insensitively against OutlineFile or
					// LegacyOutlineFile, and objects with no matching product are dropped.
					foreach (PortalObject po in cmd.Objects)
						foreach (Product prod in products)
							if (String.Compare(prod.OutlineFile, po.ID, true) == 0 || String.Compare(prod.LegacyOutlineFile, po.ID, true) == 0)
							{
								spUpdates.Children.Add(new CourseUpdatePanel(po.ID,
													 prod.Title,
													 TimeStamp.Decode(po.GetProperty("updated")),
													 TimeStamp.Decode(po.GetProperty("effective")),
													 TimeStamp.Decode(po.GetProperty("uploaded")),
													 TimeStamp.Decode(po.GetProperty("buildoutlined")),
													 po.GetProperty("location")));
								// The break stops at the first matching product, so each returned
								// object yields at most one panel.
								break;
							}
				}));
		}

		private void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (DataContext != null)
			{
				if (DataContext is Organization)
				{
					cbEstablishment.Visibility = Visibility.Visible;
					tbEstablishment.Visibility = Visibility.Collapsed;
					tbEstablishmentLabel.Text = ((Organization)DataContext).HigherEd ? "COLLEGE" : "SCHOOL";
				}
				else if (DataContext is Establishment)
				{
					if (DataContext is Company)
						tbEstablishmentLabel.Text = "COMPANY";
					else
						tbEstablishmentLabel.Text = ((School)DataContext).HigherEd ? "COLLEGE" : "SCHOOL";

					cbEstablishment.Visibility = Visibility.Collapsed;
					tbEstablishment.Visibility = Visibility.Visible;
				}
				else
				{
					tbEstablishmentLabel.Text = "LOCATION";
					cbEstablishment.Visibility = Visibility.Collapsed;
					tbEstablishment.Visibility = Visibility.Visible;
				}

				DataReload(true);
			}
		}

		private void SetButton_Click(object sender, RoutedEventArgs e)
		{
			Establishment establishment = DataContext as Establishment ?? (Establishment)cbEstablishment.SelectedItem;
			if (establishment != null)
			{
				Command ctmp = new Command() { CommandType = CommandType.SetCourseUpdates, Critical = true };
				ctmp.SetParamByName("id", establishment.ID.ToString());
				StringBuilder builder = new StringBuilder();
				foreach (CourseUpdatePanel panel in spUpdates.Children)
					builder.Append(panel.OutlineFile + "\t" + (panel.EffectiveDate.HasValue ? TimeStamp.Encode(panel.EffectiveDate.Value.Date) : "") + "\n");
				ctmp.SetParamByName("updates", builder.ToString());

				// The Command overload of SetButton_Click is the completion callback.
				DataClientQueue.Add(ctmp, new CommandHandler(SetButton_Click));
			}
		}

		private void SetButton_Click(Command cmd)
		{
			if (cmd.Status == CommandStatus.Completed)
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
				{
					// NeedApply is cleared only after the server reports the command Completed.
					foreach (CourseUpdatePanel panel in spUpdates.Children)
						panel.NeedApply = false;
					System.Windows.Forms.MessageBox.Show("Your changes have been saved.", "Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}));
		}
	}
}
