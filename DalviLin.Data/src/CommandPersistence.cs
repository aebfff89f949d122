/*
 * Stores queued commands in a local SQLite database across the Commands, CommandParameters and
 * PortalObjects tables, and rebuilds Command objects from those rows. SaveCommand asks GetSQL for
 * a list of insert statements and runs them while holding the lock on the shared connection,
 * either in its own transaction or inside a batch transaction opened by BeginUpdate. BeginUpdate
 * and EndUpdate keep a nesting count, and the shared transaction is committed only when that count
 * drops back to zero, so every BeginUpdate must be paired with an EndUpdate. LoadCommands reads
 * the command rows first, then each command's parameters and objects. DeleteCommandType runs its
 * deletes inside one such batch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

using DalviLin.WCF.PortalService;
using CommandType = DalviLin.WCF.PortalService.CommandType;

namespace DalviLin.Data
{
	/// <summary>
	/// Summary description for CommandPersistence.
	/// </summary>
	public static class CommandPersistence
	{		
		/// <summary>
		/// The batch transaction, set by the first BeginUpdate and cleared by the EndUpdate that
		/// brings the count to zero; while it is set, SaveCommand opens no transaction of its own.
		/// </summary>
		internal static SQLiteTransaction m_currentUpdateTransaction;
		/// <summary>
		/// Nesting depth of BeginUpdate calls; for example, two BeginUpdate calls followed by one
		/// EndUpdate leave 1, and the transaction stays open.
		/// </summary>
		internal static int m_UpdateCount = 0;		
		
		/// <summary>
		/// Builds one insert for the command row, one per parameter, and for each object either one
		/// row per property or a single row without property columns. Single quotes are doubled so
		/// values stay inside their SQL literals, and null names and object IDs become empty
		/// strings. A command with 2 parameters and one object with 3 properties yields 1 + 2 + 3 =
		/// 6 statements.
		/// </summary>
		private static string[] GetSQL(Command cmd)
		{
			// create command
			List<string> cmdList = new List<string>();
			// CommandType is written as its enum name and Priority as its integer; LoadCommands
			// parses both back the same way.
			cmdList.Add(String.Format("insert into Commands (CommandId,CommandType,Priority) values ('{0}','{1}',{2});", cmd.ID, cmd.CommandType,(int)cmd.Priority));
			
			if (cmd.Parameters != null)
				foreach (CommandParameter cmdParam in cmd.Parameters)
					cmdList.Add(String.Format("insert into CommandParameters (CommandId,Name,Value) values ('{0}','{1}','{2}');", cmd.ID, (cmdParam.Name ?? String.Empty).Replace("'","''"),cmdParam.Value.Replace("'","''")));
			
			// save objects and properties
			if (cmd.Objects != null)
				foreach(PortalObject po in cmd.Objects)
				{
					// An object with no properties still gets a row, so LoadCommands can recreate
					// it.
					if(po.Properties.Length > 0)
						foreach(NameValue nv in po.Properties)
							cmdList.Add(String.Format("insert into PortalObjects (CommandId,ObjectId,ObjectType,PropertyName,PropertyValue) values ('{0}','{1}','{2}','{3}','{4}');", cmd.ID, (po.ID ?? String.Empty).Replace("'","''"), po.ObjectType,(nv.Name ?? String.Empty).Replace("'","''"),nv.Value.Replace("'","''")));
					else
						cmdList.Add(String.Format("insert into PortalObjects (CommandId,ObjectId,ObjectType) values ('{0}','{1}','{2}');", cmd.ID, (po.ID ?? String.Empty).Replace("'","''"), po.ObjectType));					
				}
			
			return cmdList.ToArray();
		}
		
		public static void SaveCommand(Command cmd)
		{
			// LoadCommands and DeleteCommandType lock the same connection object, so reads and
			// deletes cannot interleave with these inserts.
			lock (LocalDB.Current)
			{
				SQLiteTransaction transaction = null;
				// When a batch is open, these statements run inside it and are committed only by
				// the final EndUpdate.
				if (m_currentUpdateTransaction == null) transaction = LocalDB.Current.BeginTransaction();
				
				try
				{
					foreach(string sql in GetSQL(cmd))
						LocalDB.Current.ExecuteNonQuery(sql);
					
					// commit transaction
					if (transaction != null) transaction.Commit();
				}
				catch
				{
					// errors can be ignored
					
					if (m_currentUpdateTransaction != null)
					{
						// A failure inside a batch rolls back the whole batch, including earlier
						// saves, and opens a fresh transaction so the pending EndUpdate still has
						// one to commit; m_UpdateCount is left unchanged, and no exception reaches
						// the caller.
						m_currentUpdateTransaction.Rollback();
						m_currentUpdateTransaction = LocalDB.Current.BeginTransaction();
					}
					
					// rollback if there are errors
					if (transaction != null) transaction.Rollback();
				}
				finally
				{
					// Only the transaction opened by this call is disposed here; the batch
					// transaction belongs to EndUpdate.
					if (transaction != null) transaction.Dispose();
				}
			}
		}
		
		public static bool CriticalCommandsInQueue
		{
			get
			{
				string strCmd = @"select count(*) from Commands where Critical != 0;";					
				object val = LocalDB.Current.ExecuteScalar(strCmd);
				// The cast to long relies on the SQLite provider returning count(*) as a 64-bit
				// integer.
				return (val != null && (long)val > 0);		
			}
		}
		
		// load commands in queue
		public static Command[] LoadCommands(int maxCommands, Dictionary<Guid, bool> excludedCommandIds, out bool moreObjects)
		{
			moreObjects = false;
			
			List<Command> commands = new List<Command>();
			
			string strCmd;
			
			// commands
			lock(LocalDB.Current)
			{
				// Rows with a non-zero Critical value come first, then the oldest UpdatedDate.
				strCmd = @"select CommandId,CommandType,Priority from Commands order by Critical desc,UpdatedDate asc;";
				using (IDataReader reader = LocalDB.Current.ExecuteReader(strCmd))
				{
					while (reader.Read())
					{
						// With maxCommands = 2, the test passes while 0, 1 or 2 commands have been
						// collected, so up to three are returned; the next readable row sets
						// moreObjects and stops the loop.
						if (commands.Count <= maxCommands)
						{
							Command c = new Command();						
							c.ID = new Guid(reader.GetString(0));
							
							//skip commands that have is specified in the excludedCommandIds list
							if (excludedCommandIds.ContainsKey(c.ID))
							{
								// Excluded IDs do not count toward the limit; excludedCommandIds
								// must not be null.
								continue;
							}
							
							c.CommandType = (CommandType)Enum.Parse(typeof(CommandType),reader.GetString(1),true);
							c.Priority = (CommandPriority)reader.GetInt32(2);
							// Every loaded command is marked critical, whatever its stored
							// Critical value.
							c.Critical = true;
							
							commands.Add(c);
						}
						else
						{
							moreObjects = true;
							break;
						}
					}
				}
				
				// parameters
				foreach (Command c in commands)
				{
					// Each command's parameters and objects are queried only after the first
					// reader has been disposed, while the connection lock is still held.
					strCmd = String.Format("select Name,Value from CommandParameters where CommandId='{0}';", c.ID);
					using (IDataReader reader = LocalDB.Current.ExecuteReader(strCmd))
					{
						List<CommandParameter> commandParams = new List<CommandParameter>();
						while (reader.Read())
						{
							commandParams.Add(new CommandParameter(reader.GetString(0),reader.GetString(1)));	
						}
						c.Parameters = commandParams.ToArray();	
					}
					
					// objects
					strCmd = String.Format("select ObjectId,ObjectType,PropertyName,PropertyValue from PortalObjects where CommandId = '{0}';", c.ID);
					using(IDataReader reader = LocalDB.Current.ExecuteReader(strCmd))
					{
						List<PortalObject> portalObjects = new List<PortalObject>();
						
						PortalObject po = null;
				
						while (reader.Read())
						{
							string id = reader.GetString(0);
							// A new PortalObject starts whenever ObjectId differs from the
							// previous row's, so properties are merged into one object only across
							// consecutive rows.
							if (po == null || po.ID != id)
							{
								po = new PortalObject();
								po.ID = id;
								// Unlike CommandType, the object type is parsed case-sensitively.
								po.ObjectType = (PortalObjectType) Enum.Parse(typeof(PortalObjectType),reader.GetString(1));
								
								portalObjects.Add(po);
							}
							
							string name = reader.GetString(2);
							string val = reader.GetString(3);
							
							// Rows with an empty property name add the object without adding a
							// property.
							if (name.Length > 0) po.SetProperty(name, val);							
						}
				
						c.Objects = portalObjects.ToArray();
					}	
				}
			}
			
			return commands.ToArray();
		}
		
		
		public static void DeleteCommand(Command cmd)
		{
			DeleteCommand(cmd.ID);
		}
		
		
		public static void DeleteCommand(Guid commandId)
		{
			// Only the Commands table is touched here.
			string strCmd = String.Format("delete from Commands where CommandId = '{0}';", commandId);
			LocalDB.Current.ExecuteNonQuery(strCmd);
		}		
				
		public static void BeginUpdate()
		{
			// Locks the type object rather than the connection, and so excludes EndUpdate but not
			// SaveCommand.
			lock(typeof(CommandPersistence))
			{
				if (m_currentUpdateTransaction == null) m_currentUpdateTransaction = LocalDB.Current.BeginTransaction();
				m_UpdateCount += 1;					
			}
		}
		
		public static void EndUpdate()
		{
			// This locks the same object as BeginUpdate, so the two exclude each other.
			lock(typeof(CommandPersistence))
			{
				m_UpdateCount -= 1;
				if (m_UpdateCount == 0)
				{
					if (m_currentUpdateTransaction != null)
					{
						// The field is cleared before Commit, so a throwing Commit still lets the
						// next BeginUpdate start a fresh transaction.
						SQLiteTransaction transaction = m_currentUpdateTransaction;
						m_currentUpdateTransaction = null;
						try
						{
							transaction.Commit();
						}
						finally
						{
							transaction.Dispose();
						}
					}
				}
			}
		}
		
		
		/// <summary>
		/// Collects the matching IDs and closes the reader before deleting anything, then deletes
		/// inside one batch so the deletes commit together at EndUpdate; no batch is opened when
		/// nothing matches.
		/// </summary>
		public static void DeleteCommandType(CommandType cmdType)
		{
			// get command ids
			lock(LocalDB.Current)
			{
				List<string> commandIds = new List<string>();
				using (IDataReader reader = LocalDB.Current.ExecuteReader(String.Format("select CommandId from Commands where CommandType = '{0}';",cmdType)))
				{
					while(reader.Read()) commandIds.Add(reader.GetString(0));
				}
				
				if (commandIds.Count > 0)
				{
					BeginUpdate();
					
					try
					{
						foreach(string id in commandIds)
						{
							DeleteCommand(new Guid(id));
						}
					}
					finally
					{
						// Runs even when a delete throws, so the nesting count stays balanced.
						EndUpdate();
					}
				}
			}
		}
	}
}
