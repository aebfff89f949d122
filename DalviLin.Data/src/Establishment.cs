using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Threading;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// What schools and companies have in common: the address, the portal settings and the
	/// licenses of the establishment.
	/// </summary>
	public abstract class Establishment : NotifyClass
	{
		internal readonly Guid _ID;
		internal ManagedCollection<License> _Licenses;

		protected Establishment(Guid id)
		{
			_ID = id;
			// The strings start empty rather than null, so Save and display code get text even for
			// fields never set.
			Name = Address = City = State = Zip = Country = Phone = CustomerId = SCORMDownloadPassword = RequiredEmailDomain = string.Empty;
			// Messages are on by default.
			UseMessages = true;
		}

		public Guid ID { get { return _ID; } }
		public string Name { get; set; }
		public string Address { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Zip { get; set; }
		public string Country { get; set; }
		public string Phone { get; set; }
		public string CustomerId { get; set; }
		public bool DisableProductUsage { get; set; }
		public bool UseMessages { get; set; }
		public bool Deleted { get; set; }
		public DateTime Modified { get; set; }
		public string SCORMDownloadPassword { get; set; }
		public string RequiredEmailDomain { get; set; }

		public ManagedCollection<License> Licenses
		{
			get
			{
				// The collection is created under the lock, so threads that read it at the same
				// moment share one instance.
				lock (this)
				{
					if (_Licenses == null)
						_Licenses = new ManagedCollection<License>(CommandType.RequestLicensesForEntity, ID.ToString(), delegate { return License.LoadByEntity(ID); });
				}
				return _Licenses;
			}
		}

		public abstract ManagedCollection<User> Administrators { get; }

		public abstract void Save();

		public abstract void Refresh();

		/// <summary>
		/// Blocks until the queue reports the command finished, whatever its outcome.
		/// </summary>
		internal static void PerformBlocking(Command command)
		{
			// There is no timeout. The wait ends only when the queue calls the handler, whatever
			// the status. For a disabled type the handler runs inside Add, so the event is already
			// set before WaitOne.
			ManualResetEvent done = new ManualResetEvent(false);
			DataClientQueue.Add(command, delegate { done.Set(); });
			done.WaitOne();
		}
	}

	/// <summary>
	/// A school of an organization, with its teachers, students, classes and administrators.
	/// </summary>
	public class School : Establishment, ICacheID, IDisplayName, IID
	{
		internal Guid _OrgId;
		internal ManagedCollection<User> _Teachers;
		internal ManagedCollection<User> _Students;
		internal ManagedCollection<Class> _Classes;
		internal ManagedCollection<User> _Administrators;
		internal ManagedCollection<User> _NonAdmins;

		public School(Guid id) : base(id)
		{
			BbHost = BbSharedSecret = BbToolRegPassword = string.Empty;
		}

		public bool HigherEd { get; set; }
		public bool DisableExamPrinting { get; set; }
		public string BbHost { get; set; }
		public string BbSharedSecret { get; set; }
		public string BbToolRegPassword { get; set; }
		public bool BbUseSSL { get; set; }

		public Guid OrganizationGuid
		{
			get { return _OrgId; }
			// The change is raised for Organization, because that property is derived from this
			// ID.
			set { _OrgId = value; DoPropertyChanged("Organization"); }
		}

		public Organization Organization
		{
			// Each read looks the organization up again, so a changed OrganizationGuid shows at
			// once.
			get { return Organization.LoadById(_OrgId); }
		}

		public string CacheID
		{
			// This is the key Load and LoadById use to find the instance in PortalObjectCache.
			get { return ID.ToString(); }
		}

		public string DisplayName
		{
			get { return Name; }
		}

		public override string ToString()
		{
			return Name;
		}

		public ManagedCollection<User> Teachers
		{
			get
			{
				lock (this)
				{
					if (_Teachers == null)
						_Teachers = new ManagedCollection<User>(CommandType.GetInstructorsForSchool, ID.ToString(), delegate { return LoadMembers(UserType.Teacher); });
				}
				return _Teachers;
			}
		}

		/// <summary>
		/// True once the teachers have come from the portal.
		/// </summary>
		public bool TeachersInitialized
		{
			// Unlike Teachers, this never creates the collection.
			get { return _Teachers != null && _Teachers.IsValid; }
		}

		public ManagedCollection<User> Students
		{
			get
			{
				lock (this)
				{
					if (_Students == null)
						_Students = new ManagedCollection<User>(CommandType.LoadUsersBySchoolId, ID.ToString(), delegate { return LoadMembers(UserType.Student); });
				}
				return _Students;
			}
		}

		public ManagedCollection<Class> Classes
		{
			get
			{
				lock (this)
				{
					if (_Classes == null)
						_Classes = new ManagedCollection<Class>(CommandType.RequestClassesForSchool, ID.ToString(), delegate { return Class.LoadClassesBySchool(this); });
				}
				return _Classes;
			}
		}

		public override ManagedCollection<User> Administrators
		{
			get
			{
				lock (this)
				{
					if (_Administrators == null)
						_Administrators = new ManagedCollection<User>(CommandType.GetSchoolAdmins, ID.ToString(), LoadAdministrators);
				}
				return _Administrators;
			}
		}

		public ManagedCollection<User> GetAdministratorsSynchronous()
		{
			// Returns a new collection on every call, separate from the one Administrators keeps.
			// It uses the synchronous threading style.
			return new ManagedCollection<User>(CommandType.GetSchoolAdmins, ID.ToString(), LoadAdministrators, ThreadingStyle.Syncronous);
		}

		/// <summary>
		/// The school's accounts that are not its administrators.
		/// </summary>
		public ManagedCollection<User> NonAdmins
		{
			get
			{
				lock (this)
				{
					if (_NonAdmins == null)
						_NonAdmins = new ManagedCollection<User>(CommandType.RequestStaffForSchool, ID.ToString(),
							delegate { return User.LoadUsersByQuery("SELECT * FROM Users WHERE OwnerGuid = ? AND ID NOT IN (SELECT AdminID FROM SchoolAdmins WHERE SchoolID = ?)", false, ID.ToString(), ID.ToString()); });
				}
				return _NonAdmins;
			}
		}

		public System.Collections.ICollection Contacts
		{
			get
			{
				ObservableCollection<NamedCollection> contacts = new ObservableCollection<NamedCollection>();
				// Built fresh on every read. Reading it creates the administrator, teacher and
				// student collections.
				contacts.Add(new NamedCollection("Administrators for " + Name, Administrators));
				contacts.Add(new NamedCollection("Teachers for " + Name, Teachers));
				contacts.Add(new NamedCollection("Students for " + Name, Students));
				return contacts;
			}
		}

		internal User[] LoadMembers(UserType userType)
		{
			// The user type is matched by the string User.NameOf returns, and rows come ordered by
			// last name.
			return User.LoadUsersByQuery("SELECT * FROM Users WHERE OwnerGuid = ? AND UserType = ? ORDER BY LastName", false, ID.ToString(), User.NameOf(userType));
		}

		internal User[] LoadAdministrators()
		{
			return User.LoadUsersByQuery("SELECT Users.* FROM Users INNER JOIN SchoolAdmins ON Users.ID = SchoolAdmins.AdminID WHERE SchoolAdmins.SchoolID = ?", false, ID.ToString());
		}

		public bool IsSchoolAdmin(User user)
		{
			return LocalDB.Current.ExecuteScalar("SELECT AdminID FROM SchoolAdmins WHERE SchoolID = ? AND AdminID = ?", ID.ToString(), user.ID.ToString()) != null;
		}

		public static void SaveAdminLink(ObjectSet set, Guid schoolGuid, Guid adminGuid)
		{
			LocalDB.Current.ExecuteNonQuery("INSERT INTO SchoolAdmins (SchoolID, AdminID) VALUES (?, ?)", schoolGuid.ToString(), adminGuid.ToString());
			User user = User.LoadById(adminGuid);
			// The user's IsSchoolAdmin is invalidated so it is recomputed with the new link.
			if (user != null && user.AsAcademicUser != null)
				user.AsAcademicUser.InvalidateProperty("IsSchoolAdmin");
		}

		public override void Save()
		{
			// INSERT OR REPLACE keyed on ID makes Save both insert and update.
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO Schools (ID, Name, Address, City, State, Zip, Country, Phone, CustomerId, DisableProductUsage, UseMessages, Deleted, Modified, SCORMDownloadPassword, RequiredEmailDomain, OrgId, HigherEd, DisableExamPrinting, BbHost, BbSharedSecret, BbToolRegPassword, BbUseSSL) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
				ID.ToString(), Name, Address, City, State, Zip, Country, Phone, CustomerId, DisableProductUsage, UseMessages, Deleted, TimeStamp.Encode(Modified),
				SCORMDownloadPassword, RequiredEmailDomain, _OrgId.ToString(), HigherEd, DisableExamPrinting, BbHost, BbSharedSecret, BbToolRegPassword, BbUseSSL);
			// Caching after the write makes LoadById and Load return this instance from now on.
			PortalObjectCache.CacheObject(this);
		}

		/// <summary>
		/// Blocks until the portal has answered, as Company.Refresh does.
		/// </summary>
		public override void Refresh()
		{
			Command command = new Command { CommandType = CommandType.RequestSchool, Priority = CommandPriority.Preemptive };
			command.SetParamByName("ID", ID.ToString());
			PerformBlocking(command);
		}

		public static School LoadById(Guid schoolGuid)
		{
			// The cache is tried first. Null comes back when neither the cache nor the table holds
			// the school.
			School school = (School)PortalObjectCache.RetrieveObject(typeof(School), schoolGuid.ToString());
			if (school == null)
			{
				School[] schools = Load("SELECT * FROM Schools WHERE ID = ?", schoolGuid.ToString());
				school = schools.Length > 0 ? schools[0] : null;
			}
			return school;
		}

		public static School[] LoadSchoolsByOrganization(Organization organization)
		{
			return Load("SELECT * FROM Schools WHERE OrgId = ? AND Deleted = 0 ORDER BY Name", organization.ID.ToString());
		}

		internal static School[] Load(string query, params object[] parameters)
		{
			List<School> schools = new List<School>();
			// The reader is open for the whole loop, so the database lock is held until every row
			// is read.
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(query, parameters))
				{
					while (reader.Read())
					{
						School school = new School(new Guid((string)reader["ID"]));
						School cached = (School)PortalObjectCache.RetrieveObject(typeof(School), school.CacheID);
						// A cached instance wins over the row. Its in-memory values are not
						// overwritten by what the table holds.
						if (cached != null)
						{
							schools.Add(cached);
							continue;
						}
						school.Name = User.Text(reader["Name"]);
						school.Address = User.Text(reader["Address"]);
						school.City = User.Text(reader["City"]);
						school.State = User.Text(reader["State"]);
						school.Zip = User.Text(reader["Zip"]);
						school.Country = User.Text(reader["Country"]);
						school.Phone = User.Text(reader["Phone"]);
						school.CustomerId = User.Text(reader["CustomerId"]);
						// SQLite returns integer columns as long. Any nonzero value reads as true.
						school.DisableProductUsage = (long)reader["DisableProductUsage"] != 0;
						school.UseMessages = (long)reader["UseMessages"] != 0;
						school.Deleted = (long)reader["Deleted"] != 0;
						school.Modified = TimeStamp.Decode((string)reader["Modified"]);
						school.SCORMDownloadPassword = User.Text(reader["SCORMDownloadPassword"]);
						school.RequiredEmailDomain = User.Text(reader["RequiredEmailDomain"]);
						school._OrgId = User.ToGuid(reader["OrgId"]);
						school.HigherEd = (long)reader["HigherEd"] != 0;
						school.DisableExamPrinting = (long)reader["DisableExamPrinting"] != 0;
						school.BbHost = User.Text(reader["BbHost"]);
						school.BbSharedSecret = User.Text(reader["BbSharedSecret"]);
						school.BbToolRegPassword = User.Text(reader["BbToolRegPassword"]);
						school.BbUseSSL = (long)reader["BbUseSSL"] != 0;
						PortalObjectCache.CacheObject(school);
						schools.Add(school);
					}
				}
			}
			return schools.ToArray();
		}
	}
}
