using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// A portal account as the client keeps it in the Users table. Its role decides which of the
	/// academic or professional views (AsStudent, AsTeacher, AsProfessionalUser ...) it has.
	/// </summary>
	public class User : NotifyClass, ICacheID, IDisplayName, IID, ISearchMatch, IComparable
	{
		internal static User current;

		internal readonly Guid id;
		internal UserType userType;
		internal AcademicUser academicUser;
		internal ProfessionalUser professionalUser;
		internal ManagedCollection<ProductActivation> activations;
		internal ManagedCollection<ProductActivation> reportProducts;
		internal ManagedCollection<ProductActivation> unexpiredActivations;
		internal ManagedCollection<Message> inboxMessages;
		internal ManagedCollection<Message> sentMessages;

		public event EventHandler InboxRebuilt;
		public event EventHandler SentMessagesRebuilt;

		public User(Guid id)
		{
			this.id = id;
			Login = Password = PasswordHash = FirstName = LastName = Email = Country = CustomerId = BbUserId = string.Empty;
			UseMessages = true;
		}

		/// <summary>
		/// The signed-in user.
		/// </summary>
		public static User Current
		{
			get { return current; }
			set { current = value; }
		}

		/// <summary>
		/// The recipient an administrator's message goes to (SendMessage's Add for an Admin): the
		/// administrator's own account.
		/// </summary>
		public static User GetCurrentUserNotfitication()
		{
			return Current;
		}

		public Guid ID { get { return id; } }
		public string Login { get; set; }
		public string Password { get; set; }
		public string PasswordHash { get; set; }
		public DateTime? LastServerLogin { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public bool EmailNotification { get; set; }
		public string Country { get; set; }
		public string CustomerId { get; set; }
		public Guid OwnerGuid { get; set; }
		public Guid OrganizationGuid { get; set; }
		public bool Deleted { get; set; }
		public DateTime? RegistrationDate { get; set; }
		public bool UseMessages { get; set; }
		public string BbUserId { get; set; }

		/// <summary>
		/// A new role gives the user new academic and professional views.
		/// </summary>
		public UserType UserType
		{
			get { return userType; }
			set
			{
				lock (this)
				{
					userType = value;
					academicUser = null;
					professionalUser = null;
				}
				DoPropertyChanged("UserType");
			}
		}

		public string UserTypeString
		{
			get { return NameOf(userType); }
		}

		/// <summary>
		/// UserType has other names for some values and ToString may give any of them, so a
		/// value's name is the one it is declared under first.
		/// </summary>
		public static string NameOf(UserType type)
		{
			return Array.Find(typeof(UserType).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static), f => f.GetValue(null).Equals(type)).Name;
		}

		public string FullName
		{
			get { return (FirstName + " " + LastName).Trim(); }
		}

		public string DisplayName
		{
			get { return FullName.Length > 0 ? FullName : Login; }
		}

		public string CacheID
		{
			get { return ID.ToString(); }
		}

		public bool IsAcademicUser
		{
			get { return userType == UserType.Student || userType == UserType.Teacher || userType == UserType.Faculty; }
		}

		public bool IsProfessionalUser
		{
			get { return userType == UserType.Professional || userType == UserType.Manager || userType == UserType.Corporate || userType == UserType.ProfessionalOrgAdmin || userType == UserType.ProfessionalUserWithCredits; }
		}

		/// <summary>
		/// A Student or Teacher for those roles; null for a user who is not academic.
		/// </summary>
		public AcademicUser AsAcademicUser
		{
			get
			{
				lock (this)
				{
					if (academicUser == null && IsAcademicUser)
						academicUser = userType == UserType.Student ? new Student(this) : userType == UserType.Teacher ? new Teacher(this) : new AcademicUser(this);
					return academicUser;
				}
			}
		}

		public Student AsStudent
		{
			get { return AsAcademicUser as Student; }
		}

		public Teacher AsTeacher
		{
			get { return AsAcademicUser as Teacher; }
		}

		/// <summary>
		/// A Manager for that role; null for a user who is not professional.
		/// </summary>
		public ProfessionalUser AsProfessionalUser
		{
			get
			{
				lock (this)
				{
					if (professionalUser == null && IsProfessionalUser)
						professionalUser = userType == UserType.Manager ? new Manager(this) : new ProfessionalUser(this);
					return professionalUser;
				}
			}
		}

		public Manager AsManager
		{
			get { return AsProfessionalUser as Manager; }
		}

		/// <summary>
		/// The school or company the user belongs to; null when neither is stored.
		/// </summary>
		public Establishment Owner
		{
			get { return (Establishment)School.LoadById(OwnerGuid) ?? Company.LoadById(OwnerGuid); }
		}

		/// <summary>
		/// The owner was saved again, so views that cached it read it anew.
		/// </summary>
		public void DoOwnerUpdated()
		{
			AcademicUser academic = academicUser;
			if (academic != null)
				academic.ClearCachedSchool();
			DoPropertyChanged("Owner");
		}

		public ManagedCollection<ProductActivation> Activations
		{
			get
			{
				lock (this)
				{
					if (activations == null)
						activations = new ManagedCollection<ProductActivation>(CommandType.RequestProductActivationsForUser, ID.ToString(), delegate { return ProductActivation.LoadByUser(this); });
					return activations;
				}
			}
		}

		public ManagedCollection<ProductActivation> Products
		{
			get { return Activations; }
		}

		/// <summary>
		/// The activations the user's reports cover, asked of the portal on their own.
		/// </summary>
		public ManagedCollection<ProductActivation> ReportProducts
		{
			get
			{
				lock (this)
				{
					if (reportProducts == null)
						reportProducts = new ManagedCollection<ProductActivation>(CommandType.RequestReportProductsForUser, ID.ToString(), delegate { return ProductActivation.LoadByUser(this); });
					return reportProducts;
				}
			}
		}

		/// <summary>
		/// Activations without an expiration date or expiring today or later.
		/// </summary>
		public ManagedCollection<ProductActivation> UnexpiredActivations
		{
			get
			{
				lock (this)
				{
					if (unexpiredActivations == null)
						unexpiredActivations = new ManagedCollection<ProductActivation>(CommandType.RequestProductActivationsForUser, ID.ToString(),
							delegate { return Array.FindAll(ProductActivation.LoadByUser(this), a => !a.ExpirationDate.HasValue || a.ExpirationDate.Value >= DateTime.Now.Date); });
					return unexpiredActivations;
				}
			}
		}

		public ManagedCollection<ProductActivation> GetActivationsSynchronous(ProgressChangeHandler progressChangeHandler)
		{
			return new ManagedCollection<ProductActivation>(CommandType.RequestProductActivationsForUser, ID.ToString(), delegate { return ProductActivation.LoadByUser(this); }, ThreadingStyle.Syncronous, progressChangeHandler);
		}

		/// <summary>
		/// The activation of the course the user opened last (the MruProduct user value).
		/// </summary>
		public ProductActivation MruProduct
		{
			get
			{
				string outlineFile = GetUserValue("MruProduct");
				return string.IsNullOrEmpty(outlineFile) ? null : Array.Find(ProductActivation.LoadByUser(this), a => a.Product != null && string.Equals(a.Product.OutlineFile, outlineFile, StringComparison.OrdinalIgnoreCase));
			}
		}

		public ManagedCollection<Bookmark> GetBookmarks(string outlineFile)
		{
			return new ManagedCollection<Bookmark>(CommandType.GetBookmarksForUser, ID.ToString(), delegate { return Array.FindAll(Bookmark.Load(this, outlineFile), b => !b.Deleted); }, outlineFile, ThreadingStyle.Asyncronous, null);
		}

		public ICollection<Report> GetReports(ReportType reportType)
		{
			List<Report> reports = new List<Report>();
			if (AsAcademicUser != null)
				AsAcademicUser.BuildReportsCollection(reports, reportType);
			else if (AsManager != null && reportType == ReportType.Group)
				Teacher.AddGroupReports(reports, "Team", "Member");
			return reports;
		}

		/// <summary>
		/// The people the user can write to: those of the company or school, else of the
		/// organization.
		/// </summary>
		public ICollection Contacts
		{
			get
			{
				Establishment owner = Owner;
				if (owner is Company)
					return ((Company)owner).Contacts;
				if (owner is School)
					return ((School)owner).Contacts;
				Organization organization = Organization.LoadById(OrganizationGuid);
				return organization != null ? organization.Contacts : new ObservableCollection<NamedCollection>();
			}
		}

		public ManagedCollection<Message> InboxMessages
		{
			get
			{
				lock (this)
				{
					if (inboxMessages == null)
					{
						inboxMessages = new ManagedCollection<Message>(CommandType.RequestInboxMessages, ID.ToString(), delegate { return Message.LoadMessages(this, false); });
						inboxMessages.RequestItemsCompleted += delegate
						{
							if (InboxRebuilt != null)
								InboxRebuilt(this, EventArgs.Empty);
							DoPropertyChanged("UnreadMessageCount");
							DoPropertyChanged("MessageCountDescription");
						};
					}
					return inboxMessages;
				}
			}
		}

		public ManagedCollection<Message> SentMessages
		{
			get
			{
				lock (this)
				{
					if (sentMessages == null)
					{
						sentMessages = new ManagedCollection<Message>(CommandType.RequestSentMessages, ID.ToString(), delegate { return Message.LoadMessages(this, true); });
						sentMessages.RequestItemsCompleted += delegate
						{
							if (SentMessagesRebuilt != null)
								SentMessagesRebuilt(this, EventArgs.Empty);
						};
					}
					return sentMessages;
				}
			}
		}

		public int UnreadMessageCount
		{
			get
			{
				int count = 0;
				foreach (Message message in InboxMessages)
					if (!message.Opened)
						count++;
				return count;
			}
		}

		public string MessageCountDescription
		{
			get
			{
				int count = UnreadMessageCount;
				return count == 0 ? "No new messages" : string.Format("{0} new message{1}", count, count == 1 ? "" : "s");
			}
		}

		/// <summary>
		/// Asks the portal for the account anew; the data client stores the answer.
		/// </summary>
		public void UpdateFromWeb()
		{
			Command command = new Command { CommandType = CommandType.RequestUserAccount };
			command.SetParamByName("ID", ID.ToString());
			DataClientQueue.Add(command);
		}

		internal string GetUserValue(string name)
		{
			return LocalDB.Current.ExecuteScalar("SELECT Value FROM UserValues WHERE UserGuid = ? AND Name = ?", ID.ToString(), name) as string;
		}

		internal void SetUserValue(string name, string value)
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO UserValues (UserGuid, Name, Value) VALUES (?, ?, ?)", ID.ToString(), name, value);
		}

		/// <summary>
		/// Asks the portal for a value stored for the user; the callback gets the portal's value, or
		/// the one kept here when the portal gave none.
		/// </summary>
		public void GetUserValueCommand(string name, Action<string> callback)
		{
			Command command = new Command { CommandType = CommandType.GetUserValue };
			command.SetParamByName("UserID", ID.ToString());
			command.SetParamByName("Name", name);
			DataClientQueue.Add(command, delegate(Command answer)
			{
				string value = answer.Status == CommandStatus.OK ? answer.GetParamByName("Value") : null;
				if (value != null)
					SetUserValue(name, value);
				callback(value ?? GetUserValue(name));
			});
		}

		/// <summary>
		/// Keeps the value here and sends it to the portal, later if it cannot be reached now.
		/// </summary>
		public void SetUserValueCommand(string name, string value)
		{
			SetUserValue(name, value);
			Command command = new Command { CommandType = CommandType.SetUserValue, Critical = true };
			command.SetParamByName("UserID", ID.ToString());
			command.SetParamByName("Name", name);
			command.SetParamByName("Value", value);
			DataClientQueue.Add(command);
		}

		/// <summary>
		/// The portal's login for an account embedded in a license.
		/// </summary>
		public static void SetUserValue(int userNum, Guid userGuid, string userName, string userPassword)
		{
			User user = LoadById(userGuid) ?? new User(userGuid);
			user.Login = userName;
			user.Password = userPassword;
			user.Save();
		}

		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO Users (ID, Login, Password, PasswordHash, LastServerLogin, FirstName, LastName, Email, EmailNotification, Country, CustomerId, UserType, OwnerGuid, OrgId, Deleted, RegistrationDate, UseMessages, BbUserId) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
				ID.ToString(), Login, Password, PasswordHash, Encode(LastServerLogin), FirstName, LastName, Email, EmailNotification, Country, CustomerId,
				UserTypeString, OwnerGuid.ToString(), OrganizationGuid.ToString(), Deleted, Encode(RegistrationDate), UseMessages, BbUserId);
			PortalObjectCache.CacheObject(this);
		}

		/// <summary>
		/// Marks the account deleted here and, when asked, on the portal too.
		/// </summary>
		public void Delete(bool deleteOnPortal)
		{
			Deleted = true;
			Save();
			DoPropertyChanged("Deleted");
			if (deleteOnPortal)
			{
				Command command = new Command { CommandType = CommandType.DeleteUser, Critical = true };
				command.SetParamByName("userID", ID.ToString());
				DataClientQueue.Add(command);
			}
		}

		/// <summary>
		/// Drops the cached instance, so the next load reads the stored row.
		/// </summary>
		public static void Purge(Guid userGuid)
		{
			ICacheID cached = PortalObjectCache.RetrieveObject(typeof(User), userGuid.ToString());
			if (cached != null)
				PortalObjectCache.UnCacheObject(cached);
		}

		public static User LoadById(Guid userGuid)
		{
			User user = (User)PortalObjectCache.RetrieveObject(typeof(User), userGuid.ToString());
			if (user == null)
			{
				User[] users = LoadUsersByQuery("SELECT * FROM Users WHERE ID = ?", true, userGuid.ToString());
				user = users.Length > 0 ? users[0] : null;
			}
			return user;
		}

		public static User LoadByLogin(string login)
		{
			User[] users = LoadUsersByQuery("SELECT * FROM Users WHERE Login = ? COLLATE NOCASE", true, login);
			return users.Length > 0 ? users[0] : null;
		}

		public static User[] LoadUsersByQuery(string query)
		{
			return LoadUsersByQuery(query, false);
		}

		/// <summary>
		/// Columns are read by name, so any query over Users or User will do. Deleted users are left
		/// out unless asked for.
		/// </summary>
		public static User[] LoadUsersByQuery(string query, bool includeDeleted, params object[] parameters)
		{
			List<User> users = new List<User>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(query, parameters))
				{
					while (reader.Read())
					{
						User user = FromReader(reader);
						if (includeDeleted || !user.Deleted)
							users.Add(user);
					}
				}
			}
			return users.ToArray();
		}

		/// <summary>
		/// The cached instance wins over the row, as for the other data classes.
		/// </summary>
		internal static User FromReader(SQLiteDataReader reader)
		{
			User user = new User(new Guid((string)reader["ID"]));
			User cached = (User)PortalObjectCache.RetrieveObject(typeof(User), user.CacheID);
			if (cached != null)
				return cached;
			user.Login = Text(reader["Login"]);
			user.Password = Text(reader["Password"]);
			user.PasswordHash = Text(reader["PasswordHash"]);
			user.LastServerLogin = Decode(reader["LastServerLogin"]);
			user.FirstName = Text(reader["FirstName"]);
			user.LastName = Text(reader["LastName"]);
			user.Email = Text(reader["Email"]);
			user.EmailNotification = Convert.ToBoolean(reader["EmailNotification"] as long? ?? 0);
			user.Country = Text(reader["Country"]);
			user.CustomerId = Text(reader["CustomerId"]);
			user.userType = (UserType)Enum.Parse(typeof(UserType), Text(reader["UserType"]), true);
			user.OwnerGuid = ToGuid(reader["OwnerGuid"]);
			user.OrganizationGuid = ToGuid(reader["OrgId"]);
			user.Deleted = Convert.ToBoolean(reader["Deleted"] as long? ?? 0);
			user.RegistrationDate = Decode(reader["RegistrationDate"]);
			user.UseMessages = Convert.ToBoolean(reader["UseMessages"] as long? ?? 1);
			user.BbUserId = Text(reader["BbUserId"]);
			PortalObjectCache.CacheObject(user);
			return user;
		}

		internal static string Text(object value)
		{
			return value as string ?? string.Empty;
		}

		internal static Guid ToGuid(object value)
		{
			string text = value as string;
			return string.IsNullOrEmpty(text) ? Guid.Empty : new Guid(text);
		}

		internal static string Encode(DateTime? value)
		{
			return value.HasValue ? TimeStamp.Encode(value.Value) : null;
		}

		internal static DateTime? Decode(object value)
		{
			string text = value as string;
			return string.IsNullOrEmpty(text) ? (DateTime?)null : TimeStamp.Decode(text);
		}

		public bool IsMatch(string searchString)
		{
			return DisplayName.ToLower().Contains(searchString) || Login.ToLower().Contains(searchString);
		}

		/// <summary>
		/// By last name, first name, then ID.
		/// </summary>
		public int CompareTo(object obj)
		{
			User other = obj as User;
			if (other == null)
				return "User".CompareTo(obj.GetType().Name);
			int result = string.Compare(LastName, other.LastName, StringComparison.CurrentCultureIgnoreCase);
			if (result == 0)
				result = string.Compare(FirstName, other.FirstName, StringComparison.CurrentCultureIgnoreCase);
			return result != 0 ? result : ID.CompareTo(other.ID);
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
