/*
 * Keeps organization records in a local SQLite database and hands out one shared in-memory
 * instance per organization ID through PortalObjectCache. Reads try the cache first, rows read
 * from the table are swapped for any instance already cached, and Save writes the row back and
 * caches the object. Schools, administrators and non-admin users are exposed as lazily built
 * ManagedCollection objects whose loader delegates run SQL queries. Administrator lists arriving
 * from the data queue as paged LoadOrgAdmins commands are buffered until a completed command
 * arrives, and then the OrganizationAdmins link table is rewritten from every buffered page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Allador.Util;
using GlobalCommon;
using DalviLin.WCF.PortalService;
using System.Collections.ObjectModel;
using System.Threading;


namespace DalviLin.Data
{
    /// <summary>
    /// CacheID, the ID as a string, is the key under which PortalObjectCache stores and finds each
    /// instance; LoadById builds the same key from the Guid.
    /// </summary>
    public class Organization : NotifyClass, ICacheID, IDisplayName, IID
    {
        public Organization(Guid id)
        {
            this._ID = id;
        }

        /// <summary>
        /// A static constructor runs once before the type is first used, so LoadOrgAdmins commands
        /// reach Organization_ApplyPortalAdmins only after Organization has been touched.
        /// </summary>
        static Organization()
        {
            DataClientQueue.RegisterCommandHandler(CommandType.LoadOrgAdmins, typeof(Organization), Organization_ApplyPortalAdmins);
        }

        internal readonly Guid _ID;

        /// <summary>
        /// Starts empty rather than null so Save can call Replace on the name of a freshly
        /// constructed organization.
        /// </summary>
        internal string _Name = string.Empty;

        internal bool _UseMessages = true;
        internal bool _DisplayEmailAddresses = true;
        internal bool _HigherEd = true;
        internal string _CustomerId = string.Empty;
        internal bool _Deleted;
        internal bool _Shared;
        internal bool _DisableProductUsage;
        internal DateTime _Modified;

        /// <summary>
        /// Set true when the Schools collection raises RequestItemsStarted and false on
        /// RequestItemsCompleted; DisplayName reads it.
        /// </summary>
        internal bool _ParentOrganizationShared;

        /// <summary>
        /// Read through the RequiredEmailDomain getter, which turns null into an empty string.
        /// </summary>
        internal string _RequiredEmailDomain = "";

        #region Public Properties

        public Guid ID { get { return this._ID; } }
        public string Name { get { return this._Name; } set { _Name = value; DoPropertyChanged("Name"); } }

        /// <summary>
        /// The name of the item, annotated with special properties such as if shared or this is a 'shadow organization (a child with a shared parent)
        /// </summary>
        public String DisplayName
        {
            // The parent-shared marker wins over the shared marker. With Name "North",
            // _ParentOrganizationShared true gives "North (**)"; only _Shared true gives "North
            // (*)"; both true still gives "North (**)"; neither gives "North".
            get
            {
                string name = this.Name;
                if (this._ParentOrganizationShared)
                {
                    name += " (**)";
                }
                else if (this._Shared)
                {
                    name += " (*)";
                }

                return name;
            }
        }

        public bool UseMessages { get { return this._UseMessages; } set { _UseMessages = value; DoPropertyChanged("UseMessages"); } }
        public bool DisplayEmailAddresses { get { return this._DisplayEmailAddresses; } set { _DisplayEmailAddresses = value; DoPropertyChanged("DisplayEmailAddresses"); } }
        public bool HigherEd { get { return this._HigherEd; } set { _HigherEd = value; DoPropertyChanged("HigherEd"); } }
        public string CustomerId { get { return this._CustomerId; } set { _CustomerId = value; } }
        public bool Deleted { get { return this._Deleted; } set { this._Deleted = value; this.DoPropertyChanged("Deleted"); } }
        public bool DisableProductUsage { get { return this._DisableProductUsage; } set { this._DisableProductUsage = value; this.DoPropertyChanged("DisableProductUsage"); } }
        public DateTime Modified { get { return this._Modified; } set { _Modified = value; } }
        public string RequiredEmailDomain {
            // Never returns null, so Save can call Replace on it even after a null was assigned.
            get { return this._RequiredEmailDomain ?? ""; }
            set { this._RequiredEmailDomain = value; }
        }

        #endregion Public Properties

        #region Public Shared Methods

        public static Organization LoadById(Guid orgId)
        {
            // Only on a cache miss is the database queried, and SelectOne caches what it reads, so
            // a second call for the same ID comes from the cache.
            Organization retVal = (Organization)PortalObjectCache.RetrieveObject(typeof(Organization), orgId.ToString());
            if (retVal == null)
                retVal = Organization.SelectOne("ID", orgId.ToString());

            return retVal;
        }

        public static Organization[] LoadAllOrganizations()
        {
            List<Organization> retVal = new List<Organization>();

            // Locking LocalDB.Current keeps this reader from overlapping other code that locks the
            // same object around its database access.
            lock (LocalDB.Current)
            {
                // Each row passes through Organization_Read, so organizations already cached come
                // back as their existing instances and not as new objects built from the row.
                using (var reader = LocalDB.Current.ExecuteReader(@"Select * From Organizations ORDER BY [Name]"))
                {
                    while (reader.Read())
                        retVal.Add(Organization.Organization_Read(reader));
                }
            }

            return retVal.ToArray();
        }

        #endregion Public Shared Methods

        #region Public Methods

        public void Save()
        {
            // If the signed-in user belongs to this organization, a change on that user's ID is
            // raised so bindings on the user refresh.
            if (User.Current.OrganizationGuid == this.ID)
                User.Current.DoPropertyChanged("ID");

            // Booleans are written as 0 or 1, single quotes in text are doubled to stay inside the
            // SQL literals, and double quotes are removed from the email domain. INSERT OR REPLACE
            // replaces an existing row that conflicts on a unique key instead of failing.
            LocalDB.Current.ExecuteNonQuery(string.Format(@"Insert or Replace Into Organizations (ID, Name, UseMessages, DisplayEmailAddresses, HigherEd, CustomerId, Deleted, DisableProductUsage, Modified, [RequiredEmailDomain]) 
                Values ('{0}', '{1}', {2}, {3}, {4}, '{5}', {6}, {7}, '{8}', '{9}')",
                this.ID,
                this.Name.Replace("'", "''"),
                Convert.ToInt32(this.UseMessages),
                Convert.ToInt32(this.DisplayEmailAddresses),
                Convert.ToInt32(this.HigherEd),
                this.CustomerId.Replace("'", "''"),
                Convert.ToInt32(this.Deleted),
                Convert.ToInt32(this.DisableProductUsage),
                TimeStamp.Encode(this.Modified),
                this.RequiredEmailDomain.Replace("\"", "").Replace("'", "''")));

            // Caching after the write means later LoadById calls can return this instance.
            PortalObjectCache.CacheObject(this);
        }

        internal ManagedCollection<School> _Schools;
        public ManagedCollection<School> Schools
        {
            get
            {
                // The lock ensures concurrent first reads create only one collection and attach
                // its handlers once.
                lock (this)
                {
                    if (this._Schools == null)
                    {
                        this._Schools = new ManagedCollection<School>(CommandType.LoadSchools,
                              this.ID.ToString(),
                              delegate() { return School.LoadSchoolsByOrganization(this); });

                        // RequestItemsStarted sets the parent-shared flag and
                        // RequestItemsCompleted clears it, and each raises a Children change so
                        // views reread the item.
                        this._Schools.RequestItemsStarted += delegate { this._ParentOrganizationShared = true; this.DoPropertyChanged("Children"); };
                        this._Schools.RequestItemsCompleted += delegate { this._ParentOrganizationShared = false; this.DoPropertyChanged("Children"); };
                    }
                }

                return this._Schools;
            }
        }


        public string CacheID
        {
            get { return this.ID.ToString(); }
        }


        internal ManagedCollection<User> _Administrators;
        public ManagedCollection<User> Administrators
        {
            get
            {
                // Builds the collection on first use without preparing it; IsOrgAdmin passes true
                // to prepare it as well.
                this.InitializeAdministrators(false);
                return this._Administrators;
            }
        }

        public System.Collections.ICollection Contacts
        {
            get
            {
                // Builds a new collection on each read, with one named group that wraps the shared
                // Schools collection.
                ObservableCollection<NamedCollection> retVal = new ObservableCollection<NamedCollection>();

                retVal.Add(new NamedCollection("Sub-Organizations", this.Schools));
        
                return retVal;
            }
        }

        #endregion Public Methods

        #region Internal and Private Methods

        /// <summary>
        /// The query text is fixed when the collection is created, and the loader delegate runs it
        /// each time the collection fetches its items.
        /// </summary>
        public void InitializeAdministrators(bool prepare)
        {
            lock (this)
            {
                if (this._Administrators == null)
                {
                    string query = string.Format(@"Select * From Users Inner Join OrganizationAdmins On Users.ID = OrganizationAdmins.AdminID Where OrganizationAdmins.OrgID = '{0}'", this.ID);
                    this._Administrators = new ManagedCollection<User>(CommandType.LoadOrgAdmins,
                        this.ID.ToString(),
                        delegate() { return User.LoadUsersByQuery(query); });

                    // Loading administrators toggles _Shared the same way Schools loading toggles
                    // the parent-shared flag, so DisplayName shows "(*)" while a load is in
                    // progress.
                    this._Administrators.RequestItemsStarted += delegate { this._Shared = true; this.DoPropertyChanged("Children"); };
                    this._Administrators.RequestItemsCompleted += delegate { this._Shared = false; this.DoPropertyChanged("Children"); };
                }
            }

            // Prepare is called outside the lock, on whichever collection the lock left in place.
            if (prepare)
                this._Administrators.Prepare();
        }

        /// <summary>
        /// Each call builds a fresh, unstored collection with the synchronous threading style,
        /// separate from the cached Administrators collection.
        /// </summary>
        public ManagedCollection<User> GetAdministratorsSynchronous()
        {
            string query = string.Format(@"Select * From Users Inner Join OrganizationAdmins On Users.ID = OrganizationAdmins.AdminID Where OrganizationAdmins.OrgID = '{0}'", this.ID);


            return new ManagedCollection<User>(CommandType.LoadOrgAdmins,
                this.ID.ToString(),
                delegate() { return User.LoadUsersByQuery(query); },
                ThreadingStyle.Syncronous);
        }


        public static void SaveAdminLink(ObjectSet set, Guid orgGuid, Guid adminGuid)
        {
            // A plain INSERT adds one link row per call and does not replace an existing one.
            LocalDB.Current.ExecuteNonQuery(string.Format(@"Insert Into OrganizationAdmins (OrgID, AdminID) 
                Values ('{0}', '{1}')", orgGuid, adminGuid));

            User user = User.LoadById(adminGuid);
            if (user != null)
            {
                // The user's cached admin properties are invalidated so they are read again with
                // the new link; if the user does not load, only the link row is written.
                user.AsAcademicUser.InvalidateProperty("OrganizationAdmins");
                user.AsAcademicUser.InvalidateProperty("AdminOrganization");
            }
        }

        /// <summary>
        /// Column indices 0 to 9 follow the order in which Save writes them: ID, Name, UseMessages,
        /// DisplayEmailAddresses, HigherEd, CustomerId, Deleted, DisableProductUsage, Modified and
        /// RequiredEmailDomain.
        /// </summary>
        static Organization Organization_Read(System.Data.SQLite.SQLiteDataReader reader)
        {
            Organization retVal = new Organization(new Guid(reader.GetString(0)));
            retVal.Name = reader.GetString(1);
            retVal.UseMessages = reader.GetBoolean(2);
            retVal.DisplayEmailAddresses = reader.GetBoolean(3);
            retVal.HigherEd = reader.GetBoolean(4);
            retVal.CustomerId = reader.GetString(5);
            retVal.Deleted = reader.GetBoolean(6);
            retVal.DisableProductUsage = reader.GetBoolean(7);
            retVal.Modified = TimeStamp.Decode(reader.GetString(8));
            // RequiredEmailDomain is the only column checked for DBNull; a null value becomes an
            // empty string.
            retVal.RequiredEmailDomain = reader.IsDBNull(9) ? "" : reader.GetString(9);

            // If another instance with this ID is already cached, that one is returned and the
            // values just read are dropped.
            return Organization.Cached(retVal);
        }

        static Organization SelectOne(string column, string value)
        {
            lock (LocalDB.Current)
            {
                // The column name is formatted into the query as given, while single quotes in the
                // value are doubled. Only the first matching row is read, and null is returned
                // when none match.
                using (var reader = LocalDB.Current.ExecuteReader(string.Format(@"Select * From Organizations Where {0} = '{1}'", column, value.Replace("'", "''"))))
                {
                    if (reader.Read())
                        return Organization.Organization_Read(reader);
                }
            }

            return null;
        }

        static Organization Cached(Organization retVal)
        {
            // Looks up the cache by this object's CacheID; on a miss the new object is stored, so
            // every later lookup for that ID yields the same instance.
            Organization cachedVal = (Organization)PortalObjectCache.RetrieveObject(typeof(Organization), retVal.CacheID);
            if (cachedVal == null)
                PortalObjectCache.CacheObject(retVal);

            return cachedVal ?? retVal;
        }

        internal ManagedCollection<User> _NonAdmins;
        public ManagedCollection<User> NonAdmins
        {
            get
            {
                lock (this)
                {
                    // Built once under the lock; its loader selects the users whose OrgId equals
                    // this organization's ID.
                    if (this._NonAdmins == null)
                        this._NonAdmins = new ManagedCollection<User>(CommandType.LoadNonAdmins,
                             this.ID.ToString(),
                             delegate() { return User.LoadUsersByQuery(string.Format(@"Select * From Users WHERE OrgId='{0}'", this.ID)); });
                }

                return this._NonAdmins;
            }
        }



        private static void Organization_ApplyPortalAdmins(Command command)
        {
            // The command's "ID" parameter must parse as a Guid; an organization that loads
            // neither from the cache nor from the database is skipped.
            Organization org = Organization.LoadById(new Guid(command.GetParamByName("ID")));
            if (org != null)
                org.ApplyAdmins(command, false);
        }

        /// <summary>
        /// Buffers the pages of one administrator load until its final command arrives.
        /// </summary>
        internal List<Command> _PendingAdminCommands;
        /// <summary>
        /// Applies the admins on a per page basis. Once the administrators are completed, then the administrators are cached
        /// </summary>
        public void ApplyAdmins(Command command, bool useTransaction)
        {
            // Each command is added first, so a completed command's own objects are included in
            // the rewrite. For example, page one arriving incomplete is only buffered; when page
            // two arrives completed, the links are rebuilt from both pages.
            if (this._PendingAdminCommands == null)
                this._PendingAdminCommands = new List<Command>();

            this._PendingAdminCommands.Add(command);

            try
            {
                // Only a completed command triggers the database rewrite; earlier pages only
                // accumulate.
                if (command.Status == CommandStatus.Completed)
                {
                    lock (LocalDB.Current)
                    {
                        System.Data.SQLite.SQLiteTransaction transaction = null;

                        if (useTransaction)
                            transaction = LocalDB.Current.BeginTransaction();

                        try
                        {
                            // The organization's existing links are deleted first, so the table
                            // ends up holding exactly the administrators listed in the buffered
                            // pages.
                            LocalDB.Current.ExecuteNonQuery(string.Format(@"Delete From OrganizationAdmins Where OrgID='{0}'", this.ID));

                            foreach (Command cmd in this._PendingAdminCommands)
                                foreach (PortalObject o in cmd.Objects)
                                    LocalDB.Current.ExecuteNonQuery(string.Format(@"Insert Into OrganizationAdmins (OrgID, AdminID) Values('{0}', '{1}')", this.ID, o.ID));

                            // Without useTransaction the delete and inserts run as separate
                            // statements, and a failure partway leaves the rows written so far in
                            // place.
                            if (transaction != null)
                                transaction.Commit();
                        }
                        catch
                        {
                            if (transaction != null)
                                transaction.Rollback();

                            // The exception is rethrown after any rollback, and the finally block
                            // still runs.
                            throw;
                        }
                    }
                }
            }
            finally
            {
                // Completed and Rejected both end the batch, so the next command starts a new
                // buffer; other statuses keep the pages buffered.
                if (command.Status == CommandStatus.Completed || command.Status == CommandStatus.Rejected)
                    this._PendingAdminCommands = null;
            }
        }

        public void Refresh()
        {
            // The event lets this method wait for the asynchronous queue to finish the command.
            ManualResetEvent reset = new ManualResetEvent(false);

            Command command = new Command();
            command.CommandType = CommandType.RefreshOrganizations;
            command.SetParamByName("OrgId", this.ID.ToString());
            command.Priority = CommandPriority.High;

            // The command carries the organization ID under "OrgId" and high priority, and the
            // callback only signals the event.
            DataClientQueue.Add(command,
                delegate(Command cmd)
                {
                    reset.Set();
                });

            // Blocks the calling thread until the queue invokes the callback, whatever the
            // command's outcome.
            reset.WaitOne();
        }

        public bool IsOrgAdmin(User user)
        {
            // Passing true creates the Administrators collection if needed and prepares it, and
            // that happens before the link table is queried.
            this.InitializeAdministrators(true);
            lock (LocalDB.Current)
            {
                // Parameters are bound positionally to the two placeholders; ExecuteScalar returns
                // the first column of the first row, so a non-null, non-DBNull result means a
                // matching link row exists.
                object obj = LocalDB.Current.ExecuteScalar(@"Select * From OrganizationAdmins Where OrgID = ? And AdminID = ?", this.ID.ToString(), user.ID.ToString());
                if ((obj != null) && (obj != DBNull.Value))
                    return true;
            }

            return false;
        }
        #endregion Internal and Private Methods
    }

    /// <summary>
    /// Holds one user's completion counts and time totals for one outline, matching one
    /// OutlineProgress row.
    /// </summary>
    public class OutlineProgress
    {
        public Guid OutlineGuid;
        public int SimsCompleted;
        public int ExamsCompleted;
        public int VideosCompleted;
        public int DemosCompleted;
        public int SecondsInResource;
        public int LessonsCompleted;
        public int SecondsInSimResources;
        public int SecondsInExamResources;
        public int SecondsInVideoResources;
        public int SecondsInDemoResources;
        public int SecondsInLessonResources;

        /// <summary>
        /// Selects every row for the user and reads columns 1 to 12 into fields; the user column
        /// itself is not read back.
        /// </summary>
        public static IEnumerable<OutlineProgress> LoadByUser(User user)
        {
            List<OutlineProgress> progressObjs = new List<OutlineProgress>();

            lock (LocalDB.Current)
            {
                using (var reader = LocalDB.Current.ExecuteReader(string.Format(@"Select * From OutlineProgress Where UserGuid = '{0}'", user.ID)))
                {
                    while (reader.Read())
                    {
                        // GetGuid and GetInt32 read by position, so the table's column order must
                        // match the field order that SaveForUser writes.
                        progressObjs.Add(new OutlineProgress()
                        {
                            OutlineGuid = reader.GetGuid(1),
                            SimsCompleted = reader.GetInt32(2),
                            ExamsCompleted = reader.GetInt32(3),
                            VideosCompleted = reader.GetInt32(4),
                            DemosCompleted = reader.GetInt32(5),
                            SecondsInResource = reader.GetInt32(6),
                            LessonsCompleted = reader.GetInt32(7),
                            SecondsInSimResources = reader.GetInt32(8),
                            SecondsInExamResources = reader.GetInt32(9),
                            SecondsInVideoResources = reader.GetInt32(10),
                            SecondsInDemoResources = reader.GetInt32(11),
                            SecondsInLessonResources = reader.GetInt32(12)
                        });
                    }
                }
            }

            return progressObjs;
        }

        public void SaveForUser(User user)
        {
            // The values are positional, with the user ID first and then the fields in declaration
            // order. LoadByUser reads the fields from index 1 on, after the user ID.
            LocalDB.Current.ExecuteNonQuery(string.Format(@"Insert Into OutlineProgress Values('{0}','{1}',{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12})",
                user.ID,
                this.OutlineGuid,
                this.SimsCompleted,
                this.ExamsCompleted,
                this.VideosCompleted,
                this.DemosCompleted,
                this.SecondsInResource,
                this.LessonsCompleted,
                this.SecondsInSimResources,
                this.SecondsInExamResources,
                this.SecondsInVideoResources,
                this.SecondsInDemoResources,
                this.SecondsInLessonResources));
        }

        /// <summary>
        /// Removes all of the user's progress rows; SaveForUser always inserts and never updates an
        /// existing row.
        /// </summary>
        public static void ClearForUser(User user)
        {
            LocalDB.Current.ExecuteNonQuery(string.Format(@"Delete From OutlineProgress Where UserGuid = '{0}'", user.ID));
        }
    }
}
