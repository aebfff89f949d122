/*
 * Company records are kept in a local SQLite Company table and in the shared PortalObjectCache, so
 * each company id resolves to a single cached instance. Companies are looked up by id or by state,
 * and saved with INSERT OR REPLACE. The class also builds lazy ManagedCollection lists of
 * administrators, managers, employees, non-administrators and teams. Their loading events set and
 * clear flags that DisplayName shows and announces through property-change notifications. A
 * handler registered by the static constructor receives LoadUsersByCompany results and rewrites
 * the User_Company link rows that define administrators.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Security;
using System.Data.SQLite;
using System.Data.SqlClient;

using GlobalCommon;
using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
    public class Company : Establishment, ICacheID, IDisplayName, IID
    {
        /// <summary>
        /// Each flag is true only while the matching collection is loading, between its
        /// RequestItemsStarted and RequestItemsCompleted events; DisplayName reads them.
        /// </summary>
        internal bool prepareAdmins;
        internal bool prepareManagers;
        internal bool prepareEmployees;
        internal bool prepareNonAdmins;
        /// <summary>
        /// Created once by InitializeAdministrators, inside lock(this), and shared by
        /// Administrators and IsCompanyAdmin.
        /// </summary>
        internal ManagedCollection<User> admins;
        internal ManagedCollection<User> managers = null;
        internal ManagedCollection<User> employees = null;
        internal ManagedCollection<User> nonAdmins = null;
        /// <summary>
        /// Holds LoadUsersByCompany result commands from the first result until one ends as
        /// Complete or Error, so ApplyAdmins can write the rows of every part of the result
        /// together.
        /// </summary>
        internal List<Command> adminCommands = null;
        internal ManagedCollection<Team> teams = null;


        public Company(Guid id)
            : base(id)
        {
        }
        /// <summary>
        /// Runs once before the first use of Company, so LoadUsersByCompany results reach
        /// ProcessResults_LoadUsersByCompany.
        /// </summary>
        static Company()
        {
            DataClientQueue.RegisterCommandHandler(CommandType.LoadUsersByCompany, typeof(Company), ProcessResults_LoadUsersByCompany);
        }

        public string CacheID
        {
            get
            {
                // The Guid text is the cache key that LoadById, Save and CacheCompany use with
                // PortalObjectCache.
                return ID.ToString();
            }
        }

        public static Company LoadById(Guid companyId)
        {
            // The cache is checked first; the database is read only when the id is not cached, and
            // null is returned when no row matches.
            Company company = (Company)PortalObjectCache.RetrieveObject(typeof(Company), companyId.ToString());
            if (company == null)
                company = LoadFromDatabase("Company_Guid", companyId.ToString());
            return company;
        }

        public override void Save()
        {
            // When the signed-in user belongs to this company, a change of AsCompanyUser is raised
            // so views bound to it reread it.
            if (User.Current.OwnerGuid == ID)
                User.Current.DoPropertyChanged("AsCompanyUser");
            // The column order matches the indexes read by PopulateObject; PortalDataProvider_Guid
            // (index 13) is written as 0 and is not read back.
            string sql =
                "INSERT OR REPLACE INTO Company " +
                "    (Company_Guid, Name, Address, City, State, Zip, Country, Phone, CustomerId, DisableProductUsage, UseMessages, " +
                "    Deleted, Modified, PortalDataProvider_Guid, SCORMDownloadPassword, RequiredEmailDomain) " +
                "VALUES " + 
                "   ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', {9}, {10}, {11}, '{12}', {13}, '{14}', '{15}')";

            // Single quotes are doubled to fit inside SQL string literals, booleans are stored as
            // 0 or 1, and spaces are removed from RequiredEmailDomain, so "a.com, b.com" is stored
            // as "a.com,b.com".
            LocalDB.Current.ExecuteNonQuery(string.Format(sql,
                ID,
                Name.Replace("'", "''"),
                Address.Replace("'", "''"),
                City.Replace("'", "''"),
                State.Replace("'", "''"),
                Zip.Replace("'", "''"),
                Country.Replace("'", "''"),
                Phone.Replace("'", "''"),
                CustomerId.Replace("'", "''"),
                Convert.ToInt32(DisableProductUsage),
                Convert.ToInt32(UseMessages),
                Convert.ToInt32(Deleted),
                TimeStamp.Encode(this.Modified),
                0,
                SCORMDownloadPassword.Replace("'", "''"),
                RequiredEmailDomain.Replace(" ", "").Replace("'", "''")));
            // Caching after the write lets LoadById return this instance without going back to the
            // database.
            PortalObjectCache.CacheObject(this);
        }
        public string DisplayName
        {
            get
            {
                // Only one loading tag is appended, checked in the order admins, managers,
                // employees, non-admins, so with prepareAdmins and prepareEmployees both true the
                // result is Name plus " [prepareAdmins=true]".
                string result = Name;
                if (this.prepareAdmins)
                    result += " [prepareAdmins=true]";
                else if (this.prepareManagers)
                    result += " [prepareManagers=true]";
                else if (this.prepareEmployees)
                    result += " [prepareEmployees=true]";
                else if (this.prepareNonAdmins)
                    result += " [prepareNonAdmins=true]";
                return result;
            }
        }

        public static Company[] LoadCompaniesByState(string state)
        {
            List<Company> companies = new List<Company>();
            lock (LocalDB.Current) // createe problems with sync threads trying to access sameobj array at same time
            {
                // Deleted rows and the row named TestCompany are excluded; a null state is
                // searched as an empty string.
                const string sql = "SELECT * FROM Company WHERE State = '{0}' AND Deleted = 0 AND Name != 'TestCompany'";
                using (SQLiteDataReader dr = LocalDB.Current.ExecuteReader(string.Format(sql, (state ?? string.Empty).Replace("'", "''"))))
                {
                    while (dr.Read())
                    {
                        var company = new Company(new Guid(dr.GetString(0)));
                        PopulateObject(company, dr);
                        // CacheCompany may return an already-cached instance in place of the one
                        // just read, so the array holds the shared objects.
                        companies.Add(CacheCompany(company));
                    }
                }
            }
            return companies.ToArray();
        }

        public static ManagedCollection<Company> GetCompaniesByState(string state)
        {
            // The loader runs whenever the collection asks for its items, keyed by the
            // LoadCompaniesByState command type and the state.
            return new ManagedCollection<Company>(CommandType.LoadCompaniesByState, state,
                delegate()
                {
                    return Company.LoadCompaniesByState(state);
                });
        }

        public override string ToString()
        {
            return this.Name;
        }

        #region public override ManagedCollection<User> Administrators {...}
        public override ManagedCollection<User> Administrators
        {
            get
            {
                // Passing false creates the collection without starting a load; IsCompanyAdmin
                // passes true instead.
                InitializeAdministrators(false);
                return this.admins;
            }
        }
        #endregion

        #region public ManagedCollection<User> Managers {...}
        public ManagedCollection<User> Managers
        {
            get
            {
                // The lock makes concurrent first reads create one collection, so the handlers are
                // attached only once.
                lock (this)
                {
                    if (this.managers == null)
                    {
                        this.managers = new ManagedCollection<User>(CommandType.LoadManagers, this.ID.ToString(),
                            this.LoadManagers);
                        // These handlers keep prepareManagers and DisplayName in step with the
                        // load, raising DisplayName changes when a load starts and when it ends.
                        this.managers.RequestItemsStarted += delegate(object sender, EventArgs e)
                            {
                                this.prepareManagers = true;
                                base.DoPropertyChanged("DisplayName");
                            };
                        this.managers.RequestItemsCompleted += delegate(object sender, EventArgs e)
                            {
                                this.prepareManagers = false;
                                base.DoPropertyChanged("DisplayName");
                            };
                    }
                }
                return this.managers;
            }
        }
        #endregion

        #region public ManagedCollection<User> Employees {...}
        public ManagedCollection<User> Employees
        {
            get
            {
                lock (this)
                {
                    if (this.employees == null)
                    {
                        // Employees covers every non-deleted user of the company, whatever their
                        // UserType, via LoadEmployees.
                        this.employees = new ManagedCollection<User>(CommandType.LoadEmployees, this.ID.ToString(),
                            this.LoadEmployees);
                        this.employees.RequestItemsStarted += delegate(object sender, EventArgs e)
                            {
                                this.prepareEmployees = true;
                                base.DoPropertyChanged("DisplayName");
                            };
                        this.employees.RequestItemsCompleted += delegate(object sender, EventArgs e)
                            {
                                this.prepareEmployees = false;
                                base.DoPropertyChanged("DisplayName");
                            };
                    }
                }
                return this.employees;
            }
        }
        #endregion

        public System.Collections.ICollection Contacts
        {
            get
            {
                // A new collection is built on every read, and reading it creates the
                // administrators, managers and employees collections if they do not exist yet.
                ObservableCollection<NamedCollection> contacts = new ObservableCollection<NamedCollection>();
                contacts.Add(new NamedCollection("Administrators for " + this.Name, this.Administrators));
                contacts.Add(new NamedCollection("Managers for " + this.Name, this.Managers));
                contacts.Add(new NamedCollection("Employees for " + this.Name, this.Employees));
                return contacts;
            }
        }


        public override void Refresh()
        {
            ManualResetEvent mr = new ManualResetEvent(false);
            // Preemptive priority lets this reload go ahead of queued work.
            Command command = new Command { CommandType = CommandType.LoadCompany, Priority = CommandPriority.Preemptive };
            command.SetParamByName("CompanyGuid", this.ID.ToString());
            // The callback only signals the event, so the reload's results are applied by the
            // queue's own handling and not here.
            DataClientQueue.Add(command,
                delegate(Command completed)
                {
                    mr.Set();
                }
            );
            // Blocks the calling thread until the queue reports the LoadCompany command complete.
            mr.WaitOne();
        }

        private static void PopulateObject(Company company, SQLiteDataReader reader)
        {
            // Indexes follow the Company column order written by Save; only SCORMDownloadPassword
            // and RequiredEmailDomain are checked for NULL, which becomes an empty string.
            company.Name = reader.GetString(1);
            company.Address = reader.GetString(2);
            company.City = reader.GetString(3);
            company.State = reader.GetString(4);
            company.Zip = reader.GetString(5);
            company.Country = reader.GetString(6);
            company.Phone = reader.GetString(7);
            company.CustomerId = reader.GetString(8);
            // Any positive stored value counts as true.
            company.DisableProductUsage = reader.GetInt32(9) > 0;
            company.UseMessages = reader.GetInt32(10) > 0;
            company.Deleted = reader.GetInt32(11) > 0;
            company.Modified = TimeStamp.Decode(reader.GetString(12));
            company.SCORMDownloadPassword = reader.IsDBNull(14) ? string.Empty : reader.GetString(14);
            company.RequiredEmailDomain = reader.IsDBNull(15) ? string.Empty : reader.GetString(15);
        }

        private static Company LoadFromDatabase(string columnName, string columnValue)
        {
            // Only columnValue is quote-escaped; columnName is placed into the SQL as given.
            string sql = string.Format(
                "SELECT * FROM Company WHERE {0} = '{1}'", columnName, columnValue.Replace("'", "''"));
            lock (LocalDB.Current)
            {
                using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(sql))
                {
                    // Only the first matching row is used.
                    if (reader.Read())
                    {
                        Company company = new Company(new Guid(reader.GetString(0)));
                        PopulateObject(company, reader);
                        return CacheCompany(company);
                    }
                }
            }
            return (null);
        }

        private static Company CacheCompany(Company company)
        {
            // When the id is already cached, the fresh copy is dropped and the cached object is
            // returned, so earlier holders keep seeing one object; otherwise the new object
            // becomes the cached one.
            Company cached = (Company)PortalObjectCache.RetrieveObject(typeof(Company), company.CacheID);
            if (cached == null)
                PortalObjectCache.CacheObject(company);
            return (cached != null) ? cached : company;
        }

        public ManagedCollection<User> NonAdmins
        {
            get
            {
                lock (this)
                {
                    if (this.nonAdmins == null)
                    {
                        // No loading handlers are attached here; the prepareNonAdmins flag is set
                        // and cleared by the Teams collection.
                        this.nonAdmins = new ManagedCollection<User>(CommandType.LoadEmployees, this.ID.ToString(),
                            this.LoadNonAdmins);
                    }
                    return this.nonAdmins;
                }
            }
        }

        private static void ProcessResults_LoadUsersByCompany(Command command)
        {
            // The company id arrives as the command's "ID" parameter; results for a company not
            // found locally are ignored.
            Guid companyId = new Guid(command.GetParamByName("ID"));
            Company agency = Company.LoadById(companyId);
            if (agency != null)
                agency.ApplyAdmins(command, false);
        }

        public void ApplyAdmins(Command command, bool useTransaction)
        {
            if (this.adminCommands == null)
                this.adminCommands = new List<Command>();
            // The command is recorded before its status is checked, so partial results are kept
            // until a Complete command arrives.
            this.adminCommands.Add(command);

            try
            {
                // Example: a first command with another status is only stored; when a second
                // command arrives Complete, the company's links are deleted and rebuilt from the
                // objects of both commands.
                if (command.Status == CommandStatus.Complete)
                {
                    SQLiteTransaction transaction;
                    lock (LocalDB.Current)
                    {
                        transaction = null;
                        if (useTransaction)
                            transaction = LocalDB.Current.BeginTransaction();
                        try
                        {
                            // Deleting first makes the table match the result exactly, dropping
                            // administrators no longer returned.
                            LocalDB.Current.ExecuteNonQuery(string.Format("DELETE FROM User_Company WHERE Company_Guid = '{0}'", this.ID));
                            foreach (Command c in this.adminCommands)
                            {
                                foreach (PortalObject o in c.Objects)
                                    LocalDB.Current.ExecuteNonQuery(string.Format("INSERT INTO User_Company (Company_Guid, User_Guid) VALUES ('{0}', '{1}')", this.ID, o.ID));
                            }
                            if (transaction != null)
                                transaction.Commit();
                        }
                        catch
                        {
                            // On failure the transaction, if any, is rolled back and the exception
                            // rethrown; without a transaction the rows already written stay.
                            if (transaction != null)
                                transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            finally
            {
                // The list is cleared on Complete or Error, even after an exception, so the next
                // load starts empty.
                if (command.Status == CommandStatus.Complete || command.Status == CommandStatus.Error)
                    this.adminCommands = null;
            }
        }

        public ManagedCollection<Team> Teams
        {
            get
            {
                lock (this)
                {
                    if (this.teams == null)
                    {
                        // The RequestItemsStarted and RequestItemsCompleted handlers toggle
                        // prepareNonAdmins, the same flag DisplayName shows for non-admins.
                        this.teams = new ManagedCollection<Team>(CommandType.LoadTeamsByCompany, this.ID.ToString(),
                            this.LoadTeamsByCompany);
                        this.teams.RequestItemsStarted += delegate(object sender, EventArgs e)
                        {
                            this.prepareNonAdmins = true;
                            base.DoPropertyChanged("DisplayName");
                        };
                        this.teams.RequestItemsCompleted += delegate(object sender, EventArgs e)
                        {
                            this.prepareNonAdmins = false;
                            base.DoPropertyChanged("DisplayName");
                        };
                    }
                }
                return this.teams;
            }
        }

        public ManagedCollection<User> GetAdministratorsSynchronous()
        {
            // Administrators are users linked through User_Company, not users with an
            // administrator UserType; deleted users are left out and the list is ordered by last
            // name.
            string sql = string.Format(
                "SELECT u.* FROM User u JOIN User_Company d ON d.User_Guid = u.User_Guid " +
                "WHERE d.Company_Guid = '{0}' AND u.Deleted = 0 ORDER BY u.LastName", this.ID);

            // A new synchronous collection is returned on every call and is not stored in the
            // admins field.
            ManagedCollection<User> admins = new ManagedCollection<User>(CommandType.LoadUsersByCompany, this.ID.ToString(),
                        delegate() { return User.LoadUsersByQuery(sql); }, ThreadingStyle.Syncronous);

            return admins;
        }

        public static void SaveAdminLink(ObjectSet set, Guid companyGuid, Guid adminGuid)
        {
            const string sql = "INSERT OR REPLACE INTO User_Company (Company_Guid, User_Guid) VALUES ('{0}', '{1}')";

            // INSERT OR REPLACE replaces any conflicting row in place of failing.
            LocalDB.Current.ExecuteNonQuery(string.Format(sql, companyGuid, adminGuid));

            User admin = User.LoadById(adminGuid);
            // Invalidating HasAdminRights makes the user's cached admin status be computed again
            // after the new link.
            if (admin != null)
                admin.AsProfessionalUser.InvalidateProperty("HasAdminRights");

        }

        public void InitializeAdministrators(bool prepare)
        {
            lock (this)
            {
                // The query matches GetAdministratorsSynchronous, but this collection is kept and
                // loads with the default threading style.
                if (this.admins == null)
                {
                    string sql = string.Format(
                        "SELECT u.* FROM User u JOIN User_Company d ON d.User_Guid = u.User_Guid " +
                        "WHERE d.Company_Guid = '{0}' AND u.Deleted = 0 ORDER BY u.LastName", this.ID);

                    this.admins = new ManagedCollection<User>(CommandType.LoadUsersByCompany, this.ID.ToString(),
                        delegate() { return User.LoadUsersByQuery(sql); });
                    this.admins.RequestItemsStarted += delegate(object sender, EventArgs e)
                        {
                            this.prepareAdmins = true;
                            base.DoPropertyChanged("DisplayName");
                        };
                    this.admins.RequestItemsCompleted += delegate(object sender, EventArgs e)
                        {
                            this.prepareAdmins = false;
                            base.DoPropertyChanged("DisplayName");
                        };
                }
            }
            // Prepare runs outside the lock, so the load is not started while lock(this) is held.
            if (prepare)
                this.admins.Prepare();
        }

        public bool IsCompanyAdmin(User user)
        {
            // This starts the administrators collection loading, but the result below comes from a
            // direct query of User_Company.
            InitializeAdministrators(true);

            lock (LocalDB.Current)
            {
                // Parameters are bound in the order user id, then company id; any returned row
                // means the user is linked as an administrator.
                object result = LocalDB.Current.ExecuteScalar("SELECT User_Guid FROM User_Company d WHERE User_Guid = ? AND Company_Guid = ?", user.ID.ToString(), this.ID.ToString());
                if (result != null && result != DBNull.Value)
                    return (true);
            }
            return (false);
        }

        private User[] LoadManagers()
        {
            // User_Guid is placed first in the result columns, ahead of all user columns; the
            // filter uses the text form of UserType.Manager.
            string sql = string.Format(
                "SELECT u.User_Guid, u.* FROM User u WHERE u.Company_Guid = '{0}' AND u.UserType = '{1}' AND u.Deleted = 0 ORDER BY u.LastName",
                this.ID, UserType.Manager);
            return User.LoadUsersByQuery(sql);
        }

        private User[] LoadEmployees()
        {
            string sql = string.Format(
                "SELECT User_Guid, * FROM User WHERE Company_Guid = '{0}' AND Deleted = 0 ORDER BY LastName",
                this.ID);
            return User.LoadUsersByQuery(sql);
        }

        private User[] LoadNonAdmins()
        {
            string sql = string.Format(
                "SELECT User_Guid, * FROM User WHERE Company_Guid = '{0}' AND Deleted = 0 AND UserType != 'Administrator' ORDER BY LastName",
                this.ID);
            return User.LoadUsersByQuery(sql);
        }

        private Team[] LoadTeamsByCompany()
        {
            // Loading is passed to Team.LoadTeamsByCompany with this company as the key.
            return Team.LoadTeamsByCompany(this);
        }

    }
}
