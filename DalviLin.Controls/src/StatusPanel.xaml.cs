/*
 * Shows a StatusPanel for each status object inside every registered container. A container
 * registers a handler, and GenerateStatusPanels queues that handler on each container's dispatcher
 * with an EmbedStatusArgs. The handler may call EmbedStatusPanel, which adds a panel and records
 * it in PanelsByStatus. A container registered later is replayed the statuses already recorded.
 * CloseStatusPanels forgets a status and queues removal of each of its panels.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;

namespace DalviLin.Controls
{
    /// <summary>
    /// Interaction logic for StatusPanel.xaml
    /// </summary>
	public partial class StatusPanel : UserControl
    {
        /// <summary>
        /// Private, so panels come only from EmbedStatusPanel.
        /// </summary>
        private StatusPanel()
        {
            this.InitializeComponent();
        }

		public delegate void EmbedStatusHandler(EmbedStatusArgs statusArgs);
		public class EmbedStatusArgs
		{
			internal readonly object StatusObject;
			public EmbedStatusArgs(object status)
			{
				this.StatusObject = status;
			}

			public object Status
			{
				get
				{
					return this.StatusObject;
				}
			}

			public void EmbedStatusPanel(Panel parentElement)
			{
				// Invoke blocks until the delegate has run on the parent's dispatcher thread, so
				// the panel is built on that thread.
				parentElement.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
					{
						StatusPanel panel = new StatusPanel();
						panel.DataContext = this.Status;
						parentElement.Children.Add(panel);
						lock (typeof(StatusPanel))
						{
							// The first panel for a status creates its list, and later panels
							// append to it.
							List<StatusPanel> panels = PanelsByStatus[this.Status] as List<StatusPanel>;
							if (panels == null)
							{
								panels = new List<StatusPanel>();
								PanelsByStatus[this.Status] = panels;
							}
							panels.Add(panel);
						}
					}));
			}
		}

		internal static readonly Hashtable ContainerHandlers = new Hashtable();
		internal static readonly Hashtable PanelsByStatus = new Hashtable();
		public static void RegisterStatusContainer(UIElement element, EmbedStatusHandler acceptStatus)
		{
			// Assigning through the indexer replaces any earlier handler for the same element.
			ContainerHandlers[element] = acceptStatus;

			lock (typeof(StatusPanel))
			{
				// Only statuses with at least one recorded panel are replayed.
				foreach (object status in PanelsByStatus.Keys)
					element.Dispatcher.BeginInvoke(DispatcherPriority.Normal, acceptStatus, new EmbedStatusArgs(status));
			}
		}

		public static void UnRegisterStatusContainer(UIElement element)
		{
			ContainerHandlers.Remove(element);
		}

		public static void GenerateStatusPanels(object status)
		{
			lock (typeof(StatusPanel))
			{
				EmbedStatusArgs args = new EmbedStatusArgs(status);
				foreach (DictionaryEntry entry in ContainerHandlers)
					((UIElement)entry.Key).Dispatcher.BeginInvoke(DispatcherPriority.Normal, (EmbedStatusHandler)entry.Value, args);
			}
		}

		private delegate void PanelRemoveHandler(StatusPanel panel, object status);
		private static void RemoveStatus(StatusPanel panel, object status)
		{
			// Object equality is reference equality, so a panel is removed only while its
			// DataContext is this exact status object.
			if (panel.DataContext == status)
			{
				if (panel.Parent != null)
					((Panel)panel.Parent).Children.Remove(panel);
			}
		}

		public static void CloseStatusPanels(object status)
		{
			lock (typeof(StatusPanel))
			{
				List<StatusPanel> panels = PanelsByStatus[status] as List<StatusPanel>;
				if (panels != null)
				{
					// The status is dropped before the removals run, so containers registered
					// afterwards are not sent it.
					PanelsByStatus.Remove(status);
					foreach (StatusPanel panel in panels)
					{
						panel.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new PanelRemoveHandler(RemoveStatus), panel, status);
					}
				}
			}
		}
	}
}
