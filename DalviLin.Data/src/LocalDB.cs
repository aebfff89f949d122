using System;
using System.Data.SQLite;
using System.IO;

using Allador.Util;

using DalviLin.Runtime;

namespace DalviLin.Data
{
	/// <summary>
	/// The client's local cache of portal data: one SQLite file, opened on first use and given its
	/// tables then. The data classes lock the instance while they read. The client settings live in
	/// it too, so it becomes Settings.Current unless other settings were given.
	/// </summary>
	public class LocalDB : ISettings
	{
		/// <summary>
		/// Folder of the database file; the program data folder unless set before first use.
		/// </summary>
		public static string Folder;

		internal static LocalDB current;
		internal readonly string fileName;
		internal SQLiteConnection connection;

		/// <summary>
		/// Tables as the data classes' SQL names them; columns read by position keep that order.
		/// Users is the user table; User (also user) names its ID as guid and User_Guid and its
		/// owner as Company_Guid, as Class and Company read them. ClassUsers is the student links
		/// of class_user_join under the names Student writes them with.
		/// </summary>
		internal const string Schema = @"
CREATE TABLE IF NOT EXISTS Settings (Name TEXT PRIMARY KEY, Value TEXT);
CREATE TABLE IF NOT EXISTS Commands (CommandId TEXT PRIMARY KEY, CommandType TEXT, Priority INTEGER, Critical INTEGER DEFAULT 1, UpdatedDate TEXT DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now')));
CREATE TABLE IF NOT EXISTS CommandParameters (CommandId TEXT REFERENCES Commands ON DELETE CASCADE, Name TEXT, Value TEXT);
CREATE TABLE IF NOT EXISTS PortalObjects (CommandId TEXT REFERENCES Commands ON DELETE CASCADE, ObjectId TEXT, ObjectType TEXT, PropertyName TEXT DEFAULT '', PropertyValue TEXT DEFAULT '');
CREATE TABLE IF NOT EXISTS CommandTypeState (CommandType TEXT PRIMARY KEY, RemoteDateTime TEXT, LocalDateTime TEXT);
CREATE TABLE IF NOT EXISTS CommunicationTriggers (Key TEXT PRIMARY KEY, Email TEXT, Popup TEXT);
CREATE TABLE IF NOT EXISTS Users (ID TEXT PRIMARY KEY, Login TEXT, Password TEXT, PasswordHash TEXT, LastServerLogin TEXT, FirstName TEXT, LastName TEXT, Email TEXT, EmailNotification INTEGER, Country TEXT, CustomerId TEXT, UserType TEXT, OwnerGuid TEXT, OrgId TEXT, Deleted INTEGER DEFAULT 0, RegistrationDate TEXT, UseMessages INTEGER, BbUserId TEXT, MAI_IMPORT TEXT, MAI_IMPORT_SKIP TEXT);
CREATE VIEW IF NOT EXISTS User AS SELECT ID AS guid, ID AS User_Guid, OwnerGuid AS Company_Guid, * FROM Users;
CREATE TABLE IF NOT EXISTS UserValues (UserGuid TEXT, Name TEXT, Value TEXT, PRIMARY KEY (UserGuid, Name));
CREATE TABLE IF NOT EXISTS Organizations (ID TEXT PRIMARY KEY, Name TEXT, UseMessages INTEGER, DisplayEmailAddresses INTEGER, HigherEd INTEGER, CustomerId TEXT, Deleted INTEGER, DisableProductUsage INTEGER, Modified TEXT, RequiredEmailDomain TEXT);
CREATE TABLE IF NOT EXISTS OrganizationAdmins (OrgID TEXT, AdminID TEXT, PRIMARY KEY (OrgID, AdminID) ON CONFLICT IGNORE);
CREATE TABLE IF NOT EXISTS Schools (ID TEXT PRIMARY KEY, Name TEXT, Address TEXT, City TEXT, State TEXT, Zip TEXT, Country TEXT, Phone TEXT, CustomerId TEXT, DisableProductUsage INTEGER, UseMessages INTEGER, Deleted INTEGER, Modified TEXT, SCORMDownloadPassword TEXT, RequiredEmailDomain TEXT, OrgId TEXT, HigherEd INTEGER, DisableExamPrinting INTEGER, BbHost TEXT, BbSharedSecret TEXT, BbToolRegPassword TEXT, BbUseSSL INTEGER);
CREATE TABLE IF NOT EXISTS SchoolAdmins (SchoolID TEXT, AdminID TEXT, PRIMARY KEY (SchoolID, AdminID) ON CONFLICT IGNORE);
CREATE TABLE IF NOT EXISTS Company (Company_Guid TEXT PRIMARY KEY, Name TEXT, Address TEXT, City TEXT, State TEXT, Zip TEXT, Country TEXT, Phone TEXT, CustomerId TEXT, DisableProductUsage INTEGER, UseMessages INTEGER, Deleted INTEGER, Modified TEXT, PortalDataProvider_Guid TEXT, SCORMDownloadPassword TEXT, RequiredEmailDomain TEXT);
CREATE TABLE IF NOT EXISTS User_Company (Company_Guid TEXT, User_Guid TEXT, PRIMARY KEY (Company_Guid, User_Guid) ON CONFLICT IGNORE);
CREATE TABLE IF NOT EXISTS team (id TEXT PRIMARY KEY, managerguid TEXT, companyguid TEXT, name TEXT, description TEXT, deleted INTEGER, timestamp TEXT);
CREATE TABLE IF NOT EXISTS teammember (userguid TEXT, teamguid TEXT, PRIMARY KEY (userguid, teamguid) ON CONFLICT IGNORE);
CREATE TABLE IF NOT EXISTS class (id TEXT PRIMARY KEY, teacher_guid TEXT, school_guid TEXT, name TEXT, description TEXT, deleted INTEGER, catalog_id TEXT, assignments_text TEXT, modified TEXT, bb_course_id TEXT);
CREATE TABLE IF NOT EXISTS class_user_join (class_id TEXT, user_guid TEXT, PRIMARY KEY (class_id, user_guid) ON CONFLICT IGNORE);
CREATE VIEW IF NOT EXISTS ClassUsers AS SELECT user_guid AS UserID, class_id AS ClassID FROM class_user_join;
CREATE TRIGGER IF NOT EXISTS ClassUsers_Insert INSTEAD OF INSERT ON ClassUsers BEGIN INSERT INTO class_user_join (class_id, user_guid) VALUES (NEW.ClassID, NEW.UserID); END;
CREATE TABLE IF NOT EXISTS certification (certification_id TEXT PRIMARY KEY, equivalent_exam_form_guid TEXT, exam_title TEXT, exam_description TEXT, report_scores INTEGER, modified TEXT);
CREATE TABLE IF NOT EXISTS certification_exams (certification_exam_id TEXT PRIMARY KEY, certification_id TEXT, class_id TEXT, allowed_retakes INTEGER, proctored INTEGER, modified TEXT);
CREATE TABLE IF NOT EXISTS product_certification (product_id INTEGER, certification_id TEXT, sim_package_required INTEGER, PRIMARY KEY (product_id, certification_id));
CREATE TABLE IF NOT EXISTS ExamSessions (ID TEXT PRIMARY KEY, StudentGuid TEXT, CertificationExamGuid TEXT, ScheduledStartDateUtc TEXT, ScheduledEndDateUtc TEXT, DateCompletedUtc TEXT, FinalScore REAL, PassingScore REAL, TotalTime INTEGER, Deleted INTEGER DEFAULT 0);
CREATE TABLE IF NOT EXISTS ExamForms (ID TEXT PRIMARY KEY, ExamName TEXT);
CREATE TABLE IF NOT EXISTS UserExams (LocalID INTEGER PRIMARY KEY, StudentID INTEGER, Saved INTEGER);
CREATE TABLE IF NOT EXISTS OutlineProgress (UserGuid TEXT, OutlineGuid TEXT, SimsCompleted INTEGER, ExamsCompleted INTEGER, VideosCompleted INTEGER, DemosCompleted INTEGER, SecondsInResource INTEGER, LessonsCompleted INTEGER, SecondsInSimResources INTEGER, SecondsInExamResources INTEGER, SecondsInVideoResources INTEGER, SecondsInDemoResources INTEGER, SecondsInLessonResources INTEGER);
CREATE TABLE IF NOT EXISTS Products (ID INTEGER PRIMARY KEY, Title TEXT, DisplayTitle TEXT, OutlineFile TEXT, LegacyOutlineFile TEXT, OutlineGuid TEXT, ISBN TEXT, Suite INTEGER, CDGroupID INTEGER, CertGroup TEXT, Hidden INTEGER, HexColor TEXT, Priority INTEGER, MinClientVersion TEXT, RedirectedCDID INTEGER, DemoCount INTEGER, ExamCount INTEGER, LessonCount INTEGER, SimCount INTEGER, VideoCount INTEGER);
CREATE VIEW IF NOT EXISTS Outlines AS SELECT OutlineGuid, OutlineFile FROM Products;
CREATE TABLE IF NOT EXISTS ProductActivations (ID TEXT PRIMARY KEY, UserGuid TEXT, CDId INTEGER, ExpirationDate TEXT, IsTrial INTEGER, LicenseID INTEGER);
CREATE TABLE IF NOT EXISTS Licenses (ID INTEGER PRIMARY KEY, EntityGuid TEXT, Description TEXT, CDIDList TEXT, ExpirationDate TEXT, ExpirationMonths INTEGER, MinIndex INTEGER, MaxIndex INTEGER, ActivationsUsed INTEGER, Deleted INTEGER DEFAULT 0);
CREATE TABLE IF NOT EXISTS SCORMLicenses (ID TEXT PRIMARY KEY, EntityGuid TEXT, CDId INTEGER, ExpirationDate TEXT);
CREATE TABLE IF NOT EXISTS Resources (ResourceGuid TEXT PRIMARY KEY, ResourceType TEXT, ResourceName TEXT, RequiredScore REAL, PossPoints INTEGER);
CREATE TABLE IF NOT EXISTS OutlineResourceLink (OutlineGuid TEXT, ResourceGuid TEXT, Title TEXT, SectionIndex TEXT, OutlineResourceGuid TEXT, Action TEXT, OutlineActivationDepthPerc TEXT, PRIMARY KEY (OutlineGuid, ResourceGuid));
CREATE TABLE IF NOT EXISTS ResourceResults (UserGuid TEXT, ResourceGuid TEXT, Score REAL, SecondsInResource INTEGER, ResultDateTime TEXT, ResponseDetails TEXT, PRIMARY KEY (UserGuid, ResourceGuid, ResultDateTime));
CREATE TABLE IF NOT EXISTS ResourceScoreSummaries (UserGuid TEXT, ResourceGuid TEXT, Score REAL, SecondsInResource INTEGER, ResultDateTime TEXT, PRIMARY KEY (UserGuid, ResourceGuid));
CREATE TABLE IF NOT EXISTS Messages (ID TEXT PRIMARY KEY, FromUserGuid TEXT, ToUserGuid TEXT, Subject TEXT, Text TEXT, SendDate TEXT, Opened INTEGER);
CREATE TABLE IF NOT EXISTS UserMessages (UserGuid TEXT, MessageID TEXT, Sent INTEGER, PRIMARY KEY (UserGuid, MessageID, Sent) ON CONFLICT IGNORE);
CREATE TABLE IF NOT EXISTS ReportDefinitions (ID TEXT PRIMARY KEY, OwnerGuid TEXT, ReportName TEXT, ReportXml TEXT, Deleted INTEGER DEFAULT 0);
CREATE TABLE IF NOT EXISTS ContentSources (OwnerGuid TEXT, SourceType TEXT, Path TEXT, Network TEXT, Options TEXT, Username TEXT, Password TEXT, Domain TEXT, AlternatePath TEXT);
CREATE TABLE IF NOT EXISTS Note (UserGuid TEXT, HRef TEXT, NoteText TEXT, Modified TEXT, Deleted INTEGER, PRIMARY KEY (UserGuid, HRef));
CREATE TABLE IF NOT EXISTS Bookmarks (ID TEXT PRIMARY KEY, UserGuid TEXT, OutlineFile TEXT, Title TEXT, ResourceIndex TEXT, HRef TEXT, Deleted INTEGER);
";

		public LocalDB(string fileName)
		{
			this.fileName = fileName;
			OpenConnection();
			ExecuteNonQuery(Schema);
		}

		/// <summary>
		/// Opens the cache on first use, or again after Close.
		/// </summary>
		public static LocalDB Current
		{
			get
			{
				lock (typeof(LocalDB))
				{
					if (current == null)
					{
						string folder = Folder ?? Path.Combine(Paths.ValroDexDataPath, "database");
						Directory.CreateDirectory(folder);
						current = new LocalDB(Path.Combine(folder, "LocalDB.db3"));
						if (Settings.Current == null || Settings.Current is LocalDB)
							Settings.Current = current;
					}
					return current;
				}
			}
		}

		/// <summary>
		/// Lets another program use the file until OpenConnection; callers hold the lock meanwhile.
		/// </summary>
		public void CloseConnection()
		{
			lock (this)
			{
				connection.Close();
			}
		}

		public void OpenConnection()
		{
			lock (this)
			{
				if (connection == null)
					connection = new SQLiteConnection("Data Source=" + fileName + ";Foreign Keys=True;Default Timeout=30");
				connection.Open();
			}
		}

		/// <summary>
		/// Closes the file; the next use of Current opens it again.
		/// </summary>
		public void Close()
		{
			lock (typeof(LocalDB))
			{
				lock (this)
					connection.Dispose();
				if (current == this)
					current = null;
			}
		}

		public SQLiteTransaction BeginTransaction()
		{
			lock (this)
				return connection.BeginTransaction();
		}

		public int ExecuteNonQuery(string sql, params object[] parameters)
		{
			lock (this)
				using (SQLiteCommand command = CreateCommand(sql, parameters))
					return command.ExecuteNonQuery();
		}

		/// <summary>
		/// Null when the query returns no row.
		/// </summary>
		public object ExecuteScalar(string sql, params object[] parameters)
		{
			lock (this)
				using (SQLiteCommand command = CreateCommand(sql, parameters))
					return command.ExecuteScalar();
		}

		public SQLiteDataReader ExecuteReader(string sql, params object[] parameters)
		{
			lock (this)
				return CreateCommand(sql, parameters).ExecuteReader();
		}

		/// <summary>
		/// Values of new statements go in as '?' parameters, in order.
		/// </summary>
		internal SQLiteCommand CreateCommand(string sql, object[] parameters)
		{
			SQLiteCommand command = new SQLiteCommand(sql, connection);
			foreach (object value in parameters)
				command.Parameters.Add(new SQLiteParameter { Value = value });
			return command;
		}

		/// <summary>
		/// Null when the setting was never set.
		/// </summary>
		public string GetSetting(string settingName)
		{
			return ExecuteScalar("SELECT Value FROM Settings WHERE Name = ?", settingName) as string;
		}

		public void SetSetting(string settingName, string settingValue)
		{
			ExecuteNonQuery("INSERT OR REPLACE INTO Settings (Name, Value) VALUES (?, ?)", settingName, settingValue);
		}

		/// <summary>
		/// Name of the folder that holds the database file.
		/// </summary>
		public string DatabaseFolderName
		{
			get { return Path.GetFileName(Path.GetDirectoryName(fileName)).ToLower(); }
		}

		/// <summary>
		/// The troubleshooter's switch turns the download accelerator off, so downloads
		/// run in a single stream.
		/// </summary>
		public void UpdateDownloadAcceleratorStatus()
		{
			WebRetriever.ForceSingleStream = IsSet(T.U(6));
		}

		/// <summary>
		/// The troubleshooter's switch turns strict CRC checking of downloads off.
		/// </summary>
		public void UpdateStrictCRCCheckingStatus()
		{
			WebRetriever.PreventCRCCheck = IsSet(T.U(7));
		}

		internal bool IsSet(string settingName)
		{
			bool value;
			return bool.TryParse(GetSetting(settingName), out value) && value;
		}
	}
}
