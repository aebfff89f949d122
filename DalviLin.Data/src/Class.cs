using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SQLite;
using System.Threading;

using GlobalCommon;

using DalviLin.WCF.PortalService;
using Allador.Util;

namespace DalviLin.Data
{
	/// <summary>
	/// Represents a Class or Session that Students may join to be grouped according to membership.
	/// </summary>
	public class Class : GlobalCommon.NotifyClass, ICacheID, IDisplayName, IID, ISearchMatch, IUserGroup, IComparable
	{
		internal static Class currentClass;
		/// <summary>
		/// Gets or sets the currently active Class for the data client.
		/// <para>
		/// If set, also caches the class for later loading.
		/// </para>
		/// </summary>
		public static Class Current
		{
			get { return currentClass; }
			set
			{
				currentClass = value;
				// Caching on set lets LoadById return this same instance later; null is not
				// cached.
				if (value != null) PortalObjectCache.CacheObject(value);
			}
		}
		
		internal Guid classID;
		internal Guid teacherGuid;
		internal Guid schoolGuid;
		internal School school;
		internal string name;
		internal bool deleted;
		internal Teacher teacher;
		internal ManagedCollection<User> students;
		internal string catalogId = string.Empty;
		internal string assignments = string.Empty;
		internal DateTime modified;
		internal string bbCourseId = null;
		internal ManagedCollection<CertificationExam> certificationExams;
		internal List<Command> commandLog;

		static Class()
		{
			// Runs once, when the type is first used. From then on, results of GetClassById
			// commands are routed to HandleGetClassById.
			DataClientQueue.RegisterCommandHandler(CommandType.GetClassById, typeof(Class), HandleGetClassById);
		}

		private static void HandleGetClassById(Command command)
		{
			// The command's "ID" parameter must parse as a Guid. If the class is neither cached
			// nor stored locally, the result is ignored. Students are applied without a
			// transaction.
			var cls = Class.LoadById(new Guid(command.GetParamByName("ID")));
			if (cls != null) cls.ApplyStudents(command, false);
		}
				
		internal string description = string.Empty;
		internal string formUrlBase = string.Empty;
		internal string sdosUrlBase = string.Empty;
		internal string startPageSuffix = string.Empty;
		internal bool isScheduled = false;
		internal bool isArchived = false;
		internal bool isUnscheduled = false;

		/// <summary/>
		public Class(Guid id)
		{
			this.classID = id;
		}

		/// <summary/>
		private Class() { }

		/// <summary>
		/// Gets the ID as a Guid.
		/// </summary>
		public Guid ID
		{
			get
			{
				return this.classID;
			}
		}

		/// <summary/>
		public Guid TeacherGuid
		{
			get
			{
				return this.teacherGuid;
			}
			set
			{
				this.teacherGuid = value;
				this.teacher = null;
				this.DoPropertyChanged("TeacherGuid");
				this.DoPropertyChanged("Teacher");
			}
		}

		/// <summary/>
		[Obsolete("Schools are no longer used; you can use TeacherGuid from your client context.")]
		public Guid SchoolGuid
		{
			get
			{
				return this.schoolGuid;
			}
			set
			{
				this.schoolGuid = value;
				this.school = null;
				this.DoPropertyChanged("SchoolGuid");
				this.DoPropertyChanged("School");
			}
		}

		/// <summary>
		/// Gets the School associated with this Class; may be null.
		/// </summary>
		[Obsolete("Schools are no longer used; you can use Teacher.User from your client context.")]
		public School School
		{
			get
			{
				lock (this)
				{
					if (this.school == null) this.school = DalviLin.Data.School.LoadById(this.SchoolGuid);
				}
				return this.school;
			}
		}

		/// <summary/>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
				this.DoPropertyChanged("Name");
			}
		}

		/// <summary/>
		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
				this.DoPropertyChanged("Description");
			}
		}

		/// <summary>
		/// Gets or sets whether this Class has been deleted.
		/// </summary>
		public bool Deleted
		{
			get
			{
				return this.deleted;
			}
			set
			{
				this.deleted = value;
			}
		}

		/// <summary/>
		public string CatalogID
		{
			get
			{
				return this.catalogId;
			}
			set
			{
				this.catalogId = value;
				this.DoPropertyChanged("CatalogID");
			}
		}

		/// <summary/>
		public string AssignmentsText
		{
			get
			{
				return this.assignments;
			}
			set
			{
				this.assignments = value;
				this.DoPropertyChanged("AssignmentsText");
			}
		}

		/// <summary>
		/// Gets or sets the course ID for the class.
		/// </summary>
		public string BbCourseId
		{
			get
			{
				// A null course ID is returned as empty, so Save can always call Replace on it.
				return this.bbCourseId ?? string.Empty;
			}
			set
			{
				bbCourseId = value;
				this.DoPropertyChanged("BbCourseId");
			}
		}

		/// <summary>
		/// Gets or sets the last known modified date and time to sync against.
		/// </summary>
		public DateTime Modified
		{
			get
			{
				return this.modified;
			}
			set
			{
				this.modified = value;
			}
		}

		/// <summary>
		/// Loads a local Class object from the client's database. Returns null if none are found.
		/// </summary>
		/// <param name="classGuid">Id of the Class to load.</param>
		/// <returns>A new Class object initialized with the data from the database.</returns>
		public static Class LoadById(Guid classGuid)
		{
			var c = (Class)PortalObjectCache.RetrieveObject(typeof(Class), classGuid.ToString());
			// The cache first, then the class table by id; null if neither has it.
			if (c == null) return LoadFromReader("id", classGuid.ToString());
			else return c;
		}

		/// <summary>
		/// Stores the data for this Class instance in the client's database.
		/// </summary>
		public void Save()
		{
			// Name, Description, CatalogID and AssignmentsText must be non-null because Replace is
			// called on each. Name has no initial value, so it must be set before saving. Quotes
			// are doubled for the SQL literals.
			LocalDB.Current.ExecuteNonQuery(String.Format("INSERT OR REPLACE INTO class (id, teacher_guid, school_guid, name, description, deleted, catalog_id, assignments_text, modified, bb_course_id) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', {5}, '{6}', '{7}', '{8}', '{9}')",
				this.ID,
				this.TeacherGuid,
				this.SchoolGuid,
				this.Name.Replace("'", "''"),
				this.Description.Replace("'", "''"),
				Convert.ToInt32(this.Deleted),
				this.CatalogID.Replace("'", "''"),
				this.AssignmentsText.Replace("'", "''"),
				TimeStamp.Encode(this.Modified),
				this.BbCourseId.Replace("'", "''")));
			PortalObjectCache.CacheObject(this);
		}

		#region IDisplayName Members

		/// <summary>
		/// Gets the decorated class name, such as special indicators for scheduling, etc.
		/// </summary>
		public string DisplayName
		{
			get
			{
				// Only one suffix is added, checked in order: scheduled, archived, unscheduled.
				var ret = Name;
				if (isScheduled) ret += " [scheduled class]";
				else if (isArchived) ret += " [archived class]";
				else if (isUnscheduled) ret += " [unscheduled class]";

				return ret;
			}
		}
		#endregion

		#region IUserGroup Members

		/// <summary>
		/// Gets the type of this class, always Class.
		/// </summary>
		public string MemberTypeName
		{
			get
			{
				return "Class";
			}
		}

		#endregion

		/// <summary>
		/// Returns this instance of a Class as a string (name).
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Name;
		}

		#region ICacheID Members
		/// <summary>
		/// Gets the cache ID.
		/// </summary>
		public string CacheID
		{
			get
			{
				return ID.ToString();
			}
		}
		#endregion

		/// <summary>
		/// Gets the teacher of this class; may be null.
		/// </summary>
		public Teacher Teacher
		{
			get
			{
				lock (this)
				{
					// Locks are taken in the order this, LocalDB.Current, then the
					// PortalObjectCache type. Other code holding more than one of them should take
					// them in the same order.
					if (this.teacher == null)
					{
						User user;
						Monitor.Enter(LocalDB.Current);
						Monitor.Enter(typeof(PortalObjectCache));
						try
						{
							user = DalviLin.Data.User.LoadById(this.TeacherGuid);
							// When no stored user exists, a placeholder teacher User with the
							// teacher's Guid is created and saved, so later loads find it.
							if (user == null)
							{
								// fake it
								var unknownUser = new User(this.TeacherGuid);
								unknownUser.UserType = UserType.Teacher;
								user = unknownUser;
								user.Save();
							}
						}
						finally
						{
							Monitor.Exit(typeof(PortalObjectCache));
							Monitor.Exit(LocalDB.Current);
						}
						// A user whose type is not Teacher leaves Teacher null, and the lookup
						// repeats on the next read.
						if (user.UserType == UserType.Teacher) this.teacher = user.AsTeacher;
					}
				}
				return this.teacher;
			}
		}

		/// <summary>
		/// Gets the teacher of this class as a user; may be null. Convenience for Class.Teacher.User.
		/// </summary>
		public User Owner
		{
			// Throws when the class has no teacher, because Teacher is then null.
			get { return this.Teacher.User; }
		}

		/// <summary>
		/// Clears all class relationships for the given student.
		/// </summary>
		/// <param name="studentGuid"></param>
		public static void ClearClassesForStudent(Guid studentGuid)
		{
			LocalDB.Current.ExecuteNonQuery(string.Format("DELETE FROM class_user_join WHERE user_guid='{0}'", studentGuid));
		}

		/// <summary>
		/// Gets members (Users) of this Class in a memory-efficient way avoiding huge responses, requesting data when necessary.
		/// </summary>
		public ManagedCollection<User> Students
		{
			get
			{
				if (this.students == null)
				{
					// While a portal request for members is running, the started and completed
					// events set and clear the scheduled marker shown in DisplayName.
					this.students = new ManagedCollection<User>(CommandType.GetClassById, this.ID.ToString(), new ManagedCollection<User>.LoadObjectsByQuery(this.LoadUserQuery));
					this.students.RequestItemsStarted += new EventHandler(OnRequestingUsers);
					this.students.RequestItemsCompleted += new EventHandler(OnUsersRequested);
				}
				return this.students;
			}
		}

		/// <summary>
		/// Gets CertificationExam objects related to this Class in a memory-efficient way avoiding huge responses, requesting data when necessary.
		/// </summary>
		public ManagedCollection<CertificationExam> CertificationExams
		{
			get
			{
				if (this.certificationExams == null)
				{
					// Exams come from the local certification_exams table.
					// InvalidateCertificationExam is the command type the collection treats as
					// invalidation.
					this.certificationExams = new ManagedCollection<CertificationExam>(CommandType.GetClassCertificationById, this.ID.ToString(), new ManagedCollection<CertificationExam>.LoadObjectsByQuery(LoadCertificationExamQuery))
					{
						InvalidateCommandType = CommandType.InvalidateCertificationExam
					};
					this.certificationExams.RequestItemsStarted += new EventHandler(OnRequestingCertificationExams);
					this.certificationExams.RequestItemsCompleted += new EventHandler(OnCertificationExamsReceived);
				}
				return this.certificationExams;
			}
		}

		#region IComparable Members
		/// <summary/>
		public int CompareTo(object obj)
		{
			// Teachers' users are compared only when both classes have a teacher; ties fall to the
			// name and then the ID. A non-Class sorts by comparing "Class" with its type name.
			if (this == obj) return 0;
			if (obj is Class)
			{
				var c = (Class)obj;
				int result = 0;
				if (this.Teacher != null && c.Teacher != null) result = this.Teacher.User.CompareTo(c.Teacher.User);
				if (result == 0) result = Name.CompareTo(c.Name);
				if (result == 0) result = ID.CompareTo(c.ID);
				return result;
			}
			return "Class".CompareTo(obj.GetType().Name);
		}
		#endregion

		#region IUserGroup Members

		/// <summary>
		/// Gets the teacher's ProductActivation list if into the database client, else null.
		/// </summary>
		public ManagedCollection<ProductActivation> Products
		{
			get
			{
				return this.Teacher != null ? this.Teacher.User.Activations : null;
			}
		}

		/// <summary>
		/// Gets the teacher's ReportProducts list if into the database client, else null.
		/// </summary>
		public INotifyCollectionChanged ReportProducts
		{
			get
			{
				return this.Teacher != null ? this.Teacher.User.ReportProducts : null;
			}
		}

		#endregion

		/// <summary>
		/// Stores the students received by the given command as members of this Class.
		/// </summary>
		public void ApplyStudents(Command command, bool useTransaction)
		{
			// Every update for a request is logged, so partial results delivered by several
			// commands are all kept. For example, two 50-user updates followed by a successful
			// 20-user update insert 120 join rows.
			if (this.commandLog == null) this.commandLog = new List<Command>();
			this.commandLog.Add(command);

			try
			{
				if (command.Status == CommandStatus.Succeeded)
				{
					lock (LocalDB.Current)
					{
						var trans = (SQLiteTransaction)null;
						// Without a transaction, a failure partway through leaves the joins
						// already written in place.
						if (useTransaction) trans = LocalDB.Current.BeginTransaction();
						try
						{
							// On success, the class's membership is replaced as a whole: existing
							// join rows are deleted, then one row is inserted per logged object.
							LocalDB.Current.ExecuteNonQuery(String.Format("DELETE FROM class_user_join WHERE class_id = '{0}'", this.ID));
							foreach (var log in this.commandLog) foreach (var o in log.Objects) LocalDB.Current.ExecuteNonQuery(String.Format("INSERT INTO class_user_join (class_id, user_guid) VALUES ('{0}', '{1}')", this.ID, o.ID));
							if (trans != null) trans.Commit();
						}
						catch
						{
							if (trans != null) trans.Rollback();
							throw;
						}
					}
				}
			}
			finally
			{
				// The log is dropped once the command finishes, whether it succeeded or failed, so
				// the next request starts empty. Any other status keeps accumulating.
				if (command.Status == CommandStatus.Succeeded || command.Status == CommandStatus.Failed) this.commandLog = null;
			}
		}

		private static Class LoadFromReader(string column, string value)
		{
			lock (LocalDB.Current)
			using (var reader = LocalDB.Current.ExecuteReader(String.Format("SELECT * FROM class WHERE {0}='{1}'", column, value.Replace("'", "''"))))
				if (reader.Read()) return LoadFromReader(reader);

			return null;
		}

		/// <summary>
		/// Columns are read by position, matching Save's column order. Modified (column 8) is read
		/// without a NULL check, so it must always be set.
		/// </summary>
		private static Class LoadFromReader(SQLiteDataReader reader)
		{
			var c = new Class();
			c.classID = new Guid(reader.GetString(0));
			c.teacherGuid = new Guid(reader.GetString(1));
			c.schoolGuid = new Guid(reader.GetString(2));
			c.name = reader.GetString(3);
			if (!reader.IsDBNull(4)) c.description = reader.GetString(4);
			c.deleted = Convert.ToBoolean(reader.GetInt32(5));
			if (!reader.IsDBNull(6)) c.catalogId = reader.GetString(6);
			if (!reader.IsDBNull(7)) c.assignments = reader.GetString(7);
			c.modified = TimeStamp.Decode(reader.GetString(8));
			c.bbCourseId = (!reader.IsDBNull(9)) ? reader.GetString(9) : string.Empty;
			return TestAndCache(c);
		}

		private User[] LoadUserQuery()
		{
			// query DB
			return User.LoadUsersByQuery(String.Format("SELECT user.* FROM user INNER JOIN class_user_join ON user.guid=class_user_join.user_guid WHERE class_user_join.class_id='{0}'", this.ID));
		}

		/// <summary>
		/// Creates a ManagedCollection of Students populated in a synchronous way
		/// </summary>
		public ManagedCollection<User> GetStudentsSynchronous(ProgressChangeHandler progressChangeHandler)
		{
			return new ManagedCollection<User>(CommandType.GetClassById, this.ID.ToString(), new ManagedCollection<User>.LoadObjectsByQuery(this.LoadUserQuery), ThreadingStyle.Syncronous, progressChangeHandler);
		}

		private CertificationExam[] LoadCertificationExamQuery()
		{
			return CertificationExam.LoadExamsByClass(this);
		}

		/// <summary>
		/// Gets all classes linked to a student
		/// </summary>
		/// <returns>an array of Class objects</returns>
		public static Class[] LoadClassesByStudent(Student student)
		{
			List<Class> l = new List<Class>();

			lock (LocalDB.Current)
			using(SQLiteDataReader reader = LocalDB.Current.ExecuteReader(String.Format("SELECT class.* FROM class INNER JOIN class_user_join ON class.id=class_user_join.class_id WHERE class_user_join.user_guid='{0}'", student.ID)))
				while(reader.Read())
					l.Add(LoadFromReader(reader));

			return l.ToArray();
		}

		/// <summary>
		/// Gets all classes linked to a teacher
		/// </summary>
		/// <returns>an array of Class objects</returns>
		public static Class[] LoadClassesByTeacher(Teacher teacher)
		{
			List<Class> l = new List<Class>();
			lock (LocalDB.Current)
			using(SQLiteDataReader reader = LocalDB.Current.ExecuteReader(String.Format("SELECT class.* FROM class WHERE class.teacher_guid='{0}' AND class.deleted=0", teacher.ID)))
				while(reader.Read())
					l.Add(LoadFromReader(reader));

			return l.ToArray();
		}

		/// <summary>
		/// Gets all classes linked to a school
		/// </summary>
		/// <returns>an array of Class objects</returns>
		public static Class[] LoadClassesBySchool(School school)
		{
			List<Class> l = new List<Class>();
			lock (LocalDB.Current)
			using(SQLiteDataReader reader = LocalDB.Current.ExecuteReader(String.Format("SELECT class.* FROM class WHERE class.school_guid='{0}' AND class.deleted=0", school.ID)))
				while(reader.Read())
					l.Add(LoadFromReader(reader));

			return l.ToArray();
		}

		#region IUserGroup Members

		/// <summary>
		/// Returns the Students ManagedCollection populated synchronously.
		/// </summary>
		[Obsolete]
		public ManagedCollection<User> GetMembersSynchronous(ProgressChangeHandler progressChangeHandler)
		{
			return this.GetStudentsSynchronous(progressChangeHandler);
		}

		#endregion

		#region ISearchMatch Members

		/// <summary/>
		public bool IsMatch(string searchString)
		{
			// Only the stored text is lowercased, so callers must pass a lowercase search string
			// for matches to be found.
			var ret = Name.ToLower().Contains(searchString);
			if (!ret && this.Teacher != null) ret = Teacher.User.ToString().ToLower().Contains(searchString);
			return ret;
		}

		#endregion

		/// <summary>
		/// Returns the cached instance when present, so every caller shares one Class per ID and
		/// freshly read values are discarded.
		/// </summary>
		private static Class TestAndCache(Class @class)
		{
			// always check cache to ensure all contained objects share same reference address
			var cachedObject = (Class)PortalObjectCache.RetrieveObject(typeof(Class), @class.ID.ToString());
			if (cachedObject == null) PortalObjectCache.CacheObject(@class);

			return cachedObject ?? @class;
		}

		#region event handlers for ManagedCollection

		private void OnRequestingUsers(object sender, EventArgs args)
		{
			this.isScheduled = true;
			DoPropertyChanged("DisplayName");
		}

		private void OnUsersRequested(object sender, EventArgs args)
		{
			this.isScheduled = false;
			DoPropertyChanged("DisplayName");
		}

		private void OnRequestingCertificationExams(object sender, EventArgs args)
		{
			// Certification exam requests use the unscheduled marker. Its completion handler
			// clears it again.
			this.isUnscheduled = true;
			DoPropertyChanged("DisplayName");
		}

		private void OnCertificationExamsReceived(object sender, EventArgs args)
		{
			this.isUnscheduled = false;
			DoPropertyChanged("DisplayName");
		}
		#endregion

		
	}
}
