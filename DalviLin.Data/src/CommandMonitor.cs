using System;
using System.Reflection;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// Follows the progress of a Command sent to the portal and hands it to a monitoring UI that is located at runtime.
	/// </summary>
	public class CommandMonitor : GlobalCommon.NotifyClass
	{
		internal readonly string title;
		internal readonly Command command;
		internal readonly CommandHandler commandHandler;
		internal string statusDetails = string.Empty;

		private CommandMonitor(string title, Command command, CommandHandler commandHandler)
		{
			this.title = title;
			this.command = command;
			this.commandHandler = commandHandler;
			// The command is queued before the UI opens, so updates may arrive before the monitor
			// is shown. The queued handler also keeps this instance reachable.
			DataClientQueue.Add(this.command, new CommandHandler(this.OnCommandUpdated));

			// The UI type is located by name at runtime. If it cannot be resolved, GetType returns
			// null and the next line throws.
			var monitorUIType = Type.GetType("DalviLin.Controls.StatusPanel, DalviLin.Controls");
			var showMethod = monitorUIType.GetMethod("GenerateStatusPanels", BindingFlags.Static | BindingFlags.Public);
			showMethod.Invoke(null, new object[] { this });
		}

		/// <summary>
		/// Queues the command and shows its progress under the given title.
		/// </summary>
		public static void PeformCommand(string title, Command command)
		{
			// Callers don't keep the instance; the constructor does all the work.
			new CommandMonitor(title, command, null);
		}

		/// <summary>
		/// Queues the command, shows its progress under the given title and passes each update to the handler.
		/// </summary>
		public static void PeformCommand(string title, Command command, CommandHandler commandHandler)
		{
			new CommandMonitor(title, command, commandHandler);
		}

		/// <summary/>
		public string Title
		{
			get
			{
				return this.title;
			}
		}

		/// <summary>
		/// Gets the latest status detail reported for the command.
		/// </summary>
		public string StatusDetails
		{
			get
			{
				return this.statusDetails;
			}
		}

		/// <summary/>
		public Command Command
		{
			get
			{
				return this.command;
			}
		}

		private void OnCommandUpdated(Command updatedCommand)
		{
			// The property change is raised only when the detail text actually changes.
			if (this.statusDetails != updatedCommand.StatusDetail)
			{
				this.statusDetails = updatedCommand.StatusDetail;
				this.DoPropertyChanged("StatusDetails");
			}

			// Any status other than Pending closes the UI. The caller's handler still receives
			// this final update afterwards.
			if (updatedCommand.Status != CommandStatus.Pending)
			{
				var monitorUIType = Type.GetType("DalviLin.Controls.StatusPanel, DalviLin.Controls");
				var closeMethod = monitorUIType.GetMethod("CloseStatusPanels", BindingFlags.Static | BindingFlags.Public);
				closeMethod.Invoke(null, new object[] { this });
			}

			if (this.commandHandler != null) this.commandHandler(updatedCommand);
		}
	}
}
