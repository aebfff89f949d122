using System;
using System.Data.SQLite;
using GlobalCommon;
using DalviLin.WCF.PortalService;
using System.Collections.Generic;
using System.Windows.Threading;

namespace DalviLin.Data
{
	/* 	team
		id								char(36)	[PK]
		managerguid						char(36)	
		companyguid						char(36)	
		name							char(50)	
		description						char(255)	

		deleted							integer		

		timestamp						char(27)	
	*/

	public class Team : NotifyClass, ICacheID, IDisplayName, IID, IUserGroup, IComparable
	{
		// Fields
		internal Guid m_id;
		internal Guid m_managerGuid;
		internal Guid m_companyGuid;
		internal Company m_company;
		internal string m_name;
		internal string m_description = string.Empty;
		internal bool m_deleted;
		internal DateTime m_modified;
		internal List<Command> m_commandHistory;
		internal Manager m_manager;
		internal bool m_isFetchingMembers;
		internal ManagedCollection<User> m_teamMembers;


		// Constructor(s)
		// - Private constructor that is used to initialise the database object when it is created from the reader
		// - Public constructor that provides a new database object that will be commited later
		static Team()
		{
			// Every FetchTeams command is routed to FinaliseMembersCommand, which finds the team
			// from the command's ID parameter.
			DataClientQueue.RegisterCommandHandler(CommandType.FetchTeams, typeof(Team), FinaliseMembersCommand);
		}

		private Team()
		{
		}

		public Team(Guid id)
		{
			m_id = id;
		}


		// Properties
		public Guid ID { get { return m_id; } }

		public Guid ManagerGuid
		{
			get { return m_managerGuid; }
			set { m_managerGuid = value; }
		}

		public Guid CompanyGuid
		{
			get { return m_companyGuid; }
			set { m_companyGuid = value; }
		}

		public Company Company
		{
			get
			{
				lock (this)
				{
					// The company is loaded from its GUID on first access and reused after that;
					// the lock keeps two threads from loading it at the same time.
					if (m_company == null)
					{
						m_company = Company.LoadById(CompanyGuid);
					}
				}

				return m_company;
			}
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public bool Deleted
		{
			get { return m_deleted; }
			set { m_deleted = value; }
		}

		public DateTime Modified
		{
			get { return m_modified; }
			set { m_modified = value; }
		}

		/// <summary>
		/// A team already in the object cache takes precedence over the freshly read copy, so there
		/// is one shared instance for each ID and its loaded members and events are kept.
		/// </summary>
		private static Team FinaliseTeam(Team cached)
		{
			Team result = PortalObjectCache.RetrieveObject(typeof(Team), cached.ID.ToString()) as Team;

			if (result == null)
			{
				PortalObjectCache.CacheObject(cached);
			}

			return result ?? cached;
		}

		public static Team LoadById(Guid teamGuid)
		{
			// The cache is checked first, and the database is read only on a miss. The result is
			// null when neither holds the team.
			Team result = PortalObjectCache.RetrieveObject(typeof(Team), teamGuid.ToString()) as Team;

			if (result == null)
			{
				return LoadTeam("id", teamGuid.ToString());
			}
			else
			{
				return result;
			}
		}


		// Properties
		public ManagedCollection<ProductActivation> Products
		{
			// Products and ReportProducts come from the manager's user, and they are null when the
			// team has no manager.
			get { return Manager == null ? null : Manager.User.Activations; }
		}


		// Private methods
		private static void FinaliseMembersCommand(Command command)
		{
			Team team = Team.LoadById(new Guid(command.GetParamByName("ID")));

			if (team != null)
			{
				// Apply the update to the local database
				team.ApplyMembers(command, false);
			}
		}

		public Manager Manager
		{
			get
			{
				lock (this)
				{
					// The manager is kept only when the user's type is Manager; for any other type
					// the property stays null and a load is tried again on the next access.
					if (m_manager == null)
					{
						User user = User.LoadById(ManagerGuid);

						if (user != null && user.UserType == UserType.Manager)
						{
							m_manager = user.AsManager;
						}
					}
				}

				return m_manager;
			}
		}

		/// <summary>
		/// Teams sort by manager user, then by name, then by ID, so two different teams never
		/// compare equal. The manager step is skipped when either team has no manager. Objects of
		/// any other type are ordered by comparing "Team" with their type name.
		/// </summary>
		public int CompareTo(object obj)
		{	// Sort by our manager and then by name
			if (this == obj) return 0;
			if (obj is Team)
			{
				Team team = (Team)obj;
				int result = 0;

				if (Manager != null && team.Manager != null)
				{
					result = Manager.User.CompareTo(team.Manager.User);
				}

				if (result == 0)
				{
					result = Name.CompareTo(team.Name);
				}

				if (result == 0)
				{
					result = ID.CompareTo(team.ID);
				}

				return result;
			}
			return "Team".CompareTo(obj.GetType().Name);
		}

		public User Owner
		{
			get { return Manager.User; }
		}

		public string CacheID
		{
			get { return ID.ToString(); }
		}

		public void Save()
		{
			// INSERT OR REPLACE overwrites the row that has the same id, so saving an existing
			// team updates it.
			LocalDB.Current.ExecuteNonQuery(
				string.Format(
					@"INSERT OR REPLACE INTO team
									(id, managerguid, companyguid, name, description, deleted, timestamp)
							 VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', {5}, '{6}')",
					m_id, m_managerGuid, m_companyGuid,
					m_name.Replace("'", "''"),
					m_description.Replace("'", "''"),
					Convert.ToInt32(m_deleted),
					TimeStamp.Encode(m_modified)));

			// After saving, this instance is placed in the cache, so later lookups by ID return
			// it.
			PortalObjectCache.CacheObject(this);
		}

		public string DisplayName
		{
			get { return m_name + (m_isFetchingMembers ? " [fetching team members...]" : ""); }
		}

		public
		ManagedCollection<User> Members
		{
			get
			{
				lock (this)
				{
					if (m_teamMembers == null)
					{
						// The collection is created once on first access, under the lock, so the
						// fetch handlers are attached only one time.
						m_teamMembers = new ManagedCollection<User>(CommandType.FetchTeams, ID.ToString(), LoadMembers);

						// These handlers switch the "[fetching team members...]" suffix in
						// DisplayName on and off, and raise the change so bound views refresh.
						m_teamMembers.RequestItemsStarted += delegate(object sender, EventArgs e)
							{
								m_isFetchingMembers = true;
								DoPropertyChanged("DisplayName");
							};

						m_teamMembers.RequestItemsCompleted += delegate(object sender, EventArgs e)
							{
								m_isFetchingMembers = false;
								DoPropertyChanged("DisplayName");
							};
					}
				}

				return m_teamMembers;
			}
		}

		public System.Collections.Specialized.INotifyCollectionChanged ReportProducts
		{
			get { return Manager == null ? null : Manager.User.ReportProducts; }
		}


		// Private static methods
		private static Team LoadTeam(string key, string value)
		{
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(string.Format(@"SELECT * FROM team WHERE {0} = '{1}'", key, value.Replace("'", "''"))))
				{
					if (reader.Read()) return LoadTeam(reader);
				}
			}
			return null;
		}

		private static Team LoadTeam(SQLiteDataReader reader)
		{
			Team item = new Team();

			// internal Guid m_id;
			item.m_id = new Guid(reader.GetString(0));

			// internal Guid m_managerGuid;
			item.m_managerGuid = new Guid(reader.GetString(1));

			// internal Guid m_companyGuid;
			item.m_companyGuid = new Guid(reader.GetString(2));


			// internal string m_name;
			item.m_name = reader.GetString(3);

			// internal string m_description;
			if (!reader.IsDBNull(4)) item.m_description = reader.GetString(4);


			// internal bool m_deleted;
			item.m_deleted = Convert.ToBoolean(reader.GetInt32(5));


			// internal DateTime m_modified;
			item.m_modified = TimeStamp.Decode(reader.GetString(6));


			return FinaliseTeam(item);
		}


		// Private methods to extend on this object that require knowledge of our class
		private User[] LoadMembers()
		{
			List<User> members = new List<User>();

			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(string.Format(@"SELECT * FROM teammember WHERE teamguid = '{0}'", ID)))
				{
					while (reader.Read())
					{
						User user = User.LoadById(new Guid(reader.GetString(0)));
						// Users that can't be loaded or are marked deleted are left out, so the
						// result can hold fewer users than there are link rows.
						if (user != null && !user.Deleted) members.Add(user);
					}
				}
			}

			return members.ToArray();
		}

		public ManagedCollection<User> GetMembersSynchronous(ProgressChangeHandler progressChangeHandler)
		{
			// Unlike Members, this builds a new synchronous collection on every call and does not
			// change the fetching flag shown in DisplayName.
			return new ManagedCollection<User>(CommandType.FetchTeams, ID.ToString(), LoadMembers, ThreadingStyle.Syncronous);
		}

		public string MemberTypeName
		{
			get { return "team members"; }
		}

		/// <summary>
		/// Commands are collected until one arrives as Complete, and then the member links are
		/// rebuilt from the objects of every collected command, so a list that spans several
		/// responses is written in full.
		/// </summary>
		public void ApplyMembers(Command command, bool useTransaction)
		{
			// Join the command to our current history of commands
			if (m_commandHistory == null)
			{
				// If we don't have a command history, then create a new one
				m_commandHistory = new List<Command>();
			}

			// We have to keep track of all the commands in case we get multiple responses for each one
			m_commandHistory.Add(command);

			try
			{
				// Only proceed if we have received our data
				if (command.Status == CommandStatus.Complete)
				{
					// Apply the changes only when we are complete
					// Fetch the necessary data

					lock (LocalDB.Current)
					{
						// If we want to use a transaction, then start one
						SQLiteTransaction transaction = null;

						if (useTransaction)
						{
							transaction = LocalDB.Current.BeginTransaction();
						}

						// The old links are deleted before the new ones are inserted, so the table
						// ends up holding only the members from the collected commands; with a
						// transaction, a failed insert rolls back to the previous list.
						try
						{
							// Remove the existing links from the database to this team
							LocalDB.Current.ExecuteNonQuery(string.Format(@"DELETE FROM teammember WHERE teamguid='{0}'", ID));

							// Add new links to the members within this team
							foreach (Command c in m_commandHistory)
							{
								foreach (PortalObject member in c.Objects)
								{
									LocalDB.Current.ExecuteNonQuery(string.Format(@"INSERT INTO teammember (teamguid, userguid) VALUES ('{0}', '{1}')", this.ID, member.ID));
								}
							}

							// Commit our changes to the DB
							if (transaction != null) transaction.Commit();
						}
						catch
						{
							if (transaction != null) transaction.Rollback();
							throw;
						}
					}
				}
			}
			finally
			{
				// This runs even when applying the members throws, so a Complete or
				// CompleteWithError status always starts a fresh history for the next fetch.
				if (command.Status == CommandStatus.Complete || command.Status == CommandStatus.CompleteWithError)
				{
					// If we've reached the end of our task, then clear the command history
					m_commandHistory = null;
				}
			}
		}

		public static Team[] LoadTeamsByManager(Manager manager)
		{
			List<Team> set = new List<Team>();

			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(string.Format(@"SELECT * FROM team WHERE managerguid = '{0}'", manager.ID)))
				{
					while (reader.Read())
					{
						set.Add(LoadTeam(reader));
					}
				}
			}

			return set.ToArray();
		}

		public static Team[] LoadTeamsByMember(ProfessionalUser user)
		{
			List<Team> set = new List<Team>();

			// Query Database
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(@"SELECT team.* FROM team INNER JOIN teammember ON team.id = teammember.teamguid WHERE teammember.userguid = ?", user.ID.ToString()))
				{
					while (reader.Read())
					{
						set.Add(LoadTeam(reader));
					}
				}
			}

			return set.ToArray();
		}

		public static Team[] LoadTeamsByCompany(Company company)
		{
			List<Team> set = new List<Team>();

			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(string.Format(@"SELECT * FROM team WHERE companyguid = '{0}'", company.ID)))
				{
					while (reader.Read())
					{
						set.Add(LoadTeam(reader));
					}
				}
			}

			return set.ToArray();
		}

		public static void ClearTeamsForMember(Guid memberGuid)
		{
			// All of the member's team links are removed, but the team rows themselves are kept.
			LocalDB.Current.ExecuteNonQuery(string.Format(@"DELETE FROM teammember WHERE userguid='{0}'", memberGuid));
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
