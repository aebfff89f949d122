/*
 * Holds per-key settings for communication triggers, namely an email text and a popup text, kept
 * in a static cache keyed by lower-cased key and stored in the CommunicationTriggers table.
 * LoadByKey returns the cached instance or reads it from the database, creating an empty trigger
 * when no row exists; Save writes the row and caches the instance. RefreshAll queues a GetTriggers
 * command carrying the timestamps last saved in CommandTypeState, and SaveCommandParameters writes
 * them back after a completed run. PostTriggers queues a critical command that carries each
 * trigger's Key and Popup.
 */
using System;
using System.Collections;
using System.Data;
using DalviLin.WCF.PortalService;
using CommandType = DalviLin.WCF.PortalService.CommandType;
using DalviLin.Runtime;
using System.Windows.Forms;

namespace DalviLin.Data
{
	/// <summary>
	/// Summary description for CommunicationTrigger.
	/// </summary>
	public class CommunicationTrigger
	{
		/// <summary>
		/// A public static field raised by HandleCommandResult, with the class type as sender.
		/// </summary>
		public static EventHandler TriggersRefreshed;
		
		internal string m_key;
		internal string m_email;
		internal string m_popup;
	
		#region object factory
		/// <summary>
		/// Keys are stored lower-cased, so lookups ignore case; a missing key reads as null.
		/// </summary>
		internal static readonly Hashtable m_cache  = new Hashtable();
		
		public CommunicationTrigger(string key)
		{
			Key = key;
		}	
		
		public string Key
		{
			get { return m_key; }
			private set { m_key = value; }
		}
	
		public string Email
		{
			get
			{
				return m_email;
			}
			set
			{
				// An empty string is stored as null, and Save writes null as SQL null.
				m_email = (value == String.Empty)?null:value;
			}
		}

		public string Popup
		{
			get
			{
				return m_popup;
			}
			set
			{
				m_popup = (value == String.Empty)?null:value;
			}
		}
		
		public bool IsEmailCapable
		{
			get
			{
				// Lower-casing makes the match case-insensitive; only the four listed keys return
				// false.
				string key = Key.ToLower();
					
					switch(key)
					{  // not supported                                                
						case "consolidateperson":
                                                case "replacecontract":
                                                case "deletecontract":                                                                                         
						case "inventoryread":
						return false;
					}
				return true;
			}
		}
		
		public bool IsPopupCapable
		{
			get
			{
				string key = Key.ToLower();
					// Only the eight listed keys return true; every other key returns false.
					switch(key)		
					{
						// supported
						case "createcontract":
						case "extendcontract":
						case "comitcontract":
						case "clonecontract":
						case "startflightcontract":
						case "extendflightcontract":				
						case "replacecontract":
						case "deletecontract":
						return true;
					}
				return false;
			}
		}
		
		public string[] SupportedTags
		{
			get
			{
				string key=Key.ToLower();
				// Partner keys get $PartnerName, and every other key gets $ContractName.
				switch(key)
				{
					case "createpartner" :
					case "updatepartner" :
						return new string[] {"$PartnerName"};
						
					default :
						return new string[] {"$ContractName"};
				}
			}
		}
	
		public static CommunicationTrigger LoadByKey(string key)
		{
			// A null result, meaning not cached, falls through to the database query; a null key
			// throws here.
			CommunicationTrigger ct = (CommunicationTrigger) m_cache[key.ToLower()];
			if (ct == null)
			{
				string strCmd = String.Format("select Key,Email,Popup from CommunicationTriggers where key = '{0}';", key.Replace("'","''"));
				
				using (IDataReader reader = LocalDB.Current.ExecuteReader(strCmd))
				{
					// With no row, a new trigger with null Email and Popup is still cached, so
					// later calls skip the query.
					ct = reader.Read()?LoadFromReader(reader):new CommunicationTrigger(key);
					m_cache[ct.Key.ToLower()] = ct;
				}
			}
			
			return ct;
		}
		
		private static CommunicationTrigger LoadFromReader(IDataRecord reader)
		{
			CommunicationTrigger ct = new CommunicationTrigger(reader.GetString(0));
			// Database nulls become null, and empty strings also become null through the setters.
			ct.Email = reader.IsDBNull(1)?null:reader.GetString(1);
			ct.Popup = reader.IsDBNull(2)?null:reader.GetString(2);
			
			return ct;
		}
		
		public static void ClearCache()
		{
			m_cache.Clear();
		}
		
		public void Save()
		{
			// "replace into" swaps out any row that conflicts on a unique key; null or empty Email
			// and Popup are written as SQL null, and other values are quoted with single quotes
			// doubled.
			string strCmd = String.Format("replace into CommunicationTriggers(Key,Email,Popup) values('{0}',{1},{2});",Key.Replace("'","''"), (String.IsNullOrEmpty(Email))?"null":"'" + Email.Replace("'","''") + "'", (String.IsNullOrEmpty(Popup))?"null":"'" + Popup.Replace("'","''") + "'");
			LocalDB.Current.ExecuteNonQuery(strCmd);
			
			//add item to cache
			m_cache[Key.ToLower()] = this;	
		}
		#endregion
		
		#region sync communication triggers with backend		
		public static void RefreshAll()
		{
			Command cmd = new Command();
			cmd.Priority = CommandPriority.Normal;
			cmd.CommandType = CommandType.GetTriggers;
		
			// The state is stored in the RemoteDateTime and LocalDateTime columns, and
			// LocalDateTime is sent only when it is not empty.
			object val = LocalDB.Current.ExecuteScalar(String.Format("select RemoteDateTime from CommandTypeState where CommandType = '{0}'",cmd.CommandType));
			// With no state row or a null RemoteDateTime, the command is queued without timestamp
			// parameters.
			if(val != null && !(val is DBNull))
			{
				// Unlike the query above, this one passes the command type as a bound parameter.
				object local = LocalDB.Current.ExecuteScalar("select LocalDateTime from CommandTypeState where CommandType = ?",cmd.CommandType.ToString());
		
				cmd.SetParamByName("RemoteDateTime",(string)val);
				if(local is string && ((string)local).Length > 0 )
					cmd.SetParamByName("LocalDateTime",(string)local);
			}
			DataClientQueue.Add(cmd,new CommandHandler(HandleCommandResult));
		}
					
		private static void HandleCommandResult(Command command)
		{
			// Other statuses are ignored; both completion and failure raise TriggersRefreshed.
			if (command.Status == CommandStatus.Completed || command.Status == CommandStatus.Failed)
			{
				if (TriggersRefreshed != null) TriggersRefreshed(typeof(CommunicationTrigger),new EventArgs());
			}
		}
		
		/// <summary>
		/// Only completed commands are stored, and a missing value becomes an empty string.
		/// RemoteDateTime "x" with no LocalDateTime stores ('x',''), and RefreshAll then sends only
		/// RemoteDateTime, because it skips the empty local value.
		/// </summary>
		public static void SaveCommandParameters(Command command)
		{
			if (command.Status == CommandStatus.Completed)
			{
				string remoteDateTime = command.GetParamByName("RemoteDateTime");
				string localDateTime = command.GetParamByName("LocalDateTime") ?? string.Empty;
				
				string strCmd = string.Format("replace into CommandTypeState(CommandType,RemoteDateTime,LocalDateTime) values ('{0}','{1}','{2}');",command.CommandType,(remoteDateTime ?? string.Empty).Replace("'","''"),localDateTime.Replace("'","''"));
				LocalDB.Current.ExecuteNonQuery(strCmd);
			}
		}
		#endregion		
		
		public static void PostTriggers(System.Collections.Generic.IEnumerable<CommunicationTrigger> triggers)
		{
			Command cmd = new Command();
			cmd.CommandType = CommandType.GetUpdatedTriggers;
			cmd.Priority = CommandPriority.Normal;
			cmd.Critical = true;
			
			foreach(CommunicationTrigger ct in triggers)
				cmd.AddObject(PortalObjectConverter.ToPortalObject(ct,"Key","Popup"));
			
			DataClientQueue.Add(cmd,new CommandHandler(HandleCommandResult2));
		}
		
		private static void HandleCommandResult2(Command command)
		{
			if (command.Status == CommandStatus.Failed)
			{
				try
				{
					// The message box is posted to the main window's dispatcher so it appears on
					// that window's thread. Nothing is shown when there is no main window, and
					// exceptions from posting are swallowed.
					if (ClientUI.MainWindow != null) ClientUI.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate() { MessageBox.Show("Updated buttons could not be updated because contract is still in edit state (try again later).","Trigger update problem",MessageBoxButtons.OK,MessageBoxIcon.Information); }));
				}
				catch
				{
				}
			}
		}
	}
}
