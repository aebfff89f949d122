/*
 * Exercises the local data layer: the offline command queue, cached portal objects (notes,
 * bookmarks, classes, teams, organizations, exams), report builders, popups and local settings.
 * All of it runs against a LocalDB placed in a fresh temp folder. DataTestBase fixes that folder
 * once, then supplies helpers that save new users, fake portal answers and force a reload that
 * bypasses PortalObjectCache. Every class here joins the "LocalDB" xUnit collection, so their
 * tests run one after another and share the same database and static queues. Counts are therefore
 * taken relative to what earlier tests may have left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// The local cache in a folder of its own; the portal cannot be reached from the tests.
	/// </summary>
	[Collection("LocalDB")]
	public class DataTestBase
	{
		/// <summary>
		/// A derived test instance must construct its base first, so this static constructor runs
		/// once, before any test body. Every test in the process then sees the same folder.
		/// </summary>
		static DataTestBase()
		{
			// A random name keeps separate runs from reading each other's cache files.
			// CreateDirectory returns the DirectoryInfo whose full path is stored.
			LocalDB.Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		/// <summary>
		/// Saves the user at once, so lookups by owner or id find it in the database. The Guid
		/// appended to LastName keeps every created user distinct.
		/// </summary>
		internal static User NewUser(UserType userType, Guid owner)
		{
			var user = new User(Guid.NewGuid()) { UserType = userType, OwnerGuid = owner, FirstName = "F", LastName = "L" + Guid.NewGuid() };
			user.Save();
			return user;
		}

		/// <summary>
		/// Builds a command shaped like a portal answer: the given status plus one User object per
		/// id, in argument order. ApplyStudents and ApplyMembers consume it.
		/// </summary>
		internal static Command Answer(CommandStatus status, params Guid[] objectIds)
		{
			var command = new Command { Status = status };
			foreach (Guid id in objectIds)
				command.AddObject(new PortalObject { ID = id.ToString(), ObjectType = PortalObjectType.User });
			return command;
		}

		/// <summary>
		/// Drops the cached instance first, so load() must read from storage rather than hand back
		/// the same object. Equal values then prove that they were saved.
		/// </summary>
		internal static T Reload<T>(T obj, Func<T> load) where T : ICacheID
		{
			PortalObjectCache.UnCacheObject(obj);
			return load();
		}
	}

	[Collection("LocalDB")]
	public class OfflineQueueTests : DataTestBase
	{
		[Fact]
		public void CriticalCommandIsPersistedAcrossReopenOthersStayInMemory()
		{
			var critical = new Command { CommandType = CommandType.SetUserValue, Critical = true, Priority = CommandPriority.High };
			critical.SetParamByName("Name", "it's");
			var po = new PortalObject { ID = "n1", ObjectType = PortalObjectType.Note };
			po.SetProperty("NoteText", "x");
			critical.AddObject(po);
			// Taken before adding because earlier tests in the collection may have left commands
			// in the static in-memory queue.
			int inMemory = DataClientQueue.Count;

			// The value "it's" contains a quote character, and the note object carries a property.
			// Both must survive persistence.
			DataClientQueue.Add(critical);
			DataClientQueue.Add(new Command { CommandType = CommandType.Ping });
			// Closing the database before loading forces LoadCommands to read the command back
			// from storage.
			LocalDB.Current.Close();

			// Only the ping raises the in-memory count. The critical command is kept by
			// CommandPersistence instead.
			Assert.Equal(inMemory + 1, DataClientQueue.Count);
			Assert.True(CommandPersistence.CriticalCommandsInQueue);
			bool more;
			// Asks for at most 100 commands. If the command is absent, Array.Find returns null and
			// the next line throws instead of failing an assertion.
			Command loaded = Array.Find(CommandPersistence.LoadCommands(100, new Dictionary<Guid, bool>(), out more), c => c.ID == critical.ID);
			Assert.Equal(CommandType.SetUserValue, loaded.CommandType);
			Assert.Equal("it's", loaded.GetParamByName("Name"));
			Assert.Equal("x", loaded.Objects[0].GetProperty("NoteText"));
			// After deletion the same load no longer returns the command, so persisted commands
			// stay until deleted explicitly.
			CommandPersistence.DeleteCommand(critical);
			Assert.DoesNotContain(CommandPersistence.LoadCommands(100, new Dictionary<Guid, bool>(), out more), c => c.ID == critical.ID);
		}

		[Fact]
		public void DisabledCommandIsAnsweredAtOnceAndNeverQueued()
		{
			// The disabled list is static state shared by the whole collection.
			DataClientQueue.AddDisabledCommandType(CommandType.MachineCheck);
			Command answered = null;
			int inMemory = DataClientQueue.Count;
			var command = new Command { CommandType = CommandType.MachineCheck, Critical = true };

			DataClientQueue.Add(command, c => answered = c);
			// Re-enabled straight after the call, so later tests that queue MachineCheck are
			// unaffected.
			DataClientQueue.RemoveDisabledCommandType(CommandType.MachineCheck);

			// The callback fires during Add with OKMore. Because the count is unchanged and
			// nothing is persisted, Critical = true does not outweigh a disabled type.
			Assert.Equal(CommandStatus.OKMore, answered.Status);
			Assert.Equal(inMemory, DataClientQueue.Count);
			bool more;
			Assert.DoesNotContain(CommandPersistence.LoadCommands(100, new Dictionary<Guid, bool>(), out more), c => c.ID == command.ID);
		}
	}

	[Collection("LocalDB")]
	public class LocalObjectTests : DataTestBase
	{
		[Fact]
		public void NoteAndBookmarkRoundTripAndDeletedOnesAreLeftOut()
		{
			User.Current = NewUser(UserType.Student, Guid.Empty);
			// The HRef contains an apostrophe, so saving and loading by HRef must cope with quote
			// characters.
			new Note { UserGuid = User.Current.ID, HRef = "a'b.htm", NoteText = "remember" }.Save();
			var bookmark = new Bookmark { UserGuid = User.Current.ID, OutlineFile = "Course.xml", Title = "Two", ResourceIndex = "1.10", HRef = "x.htm" };
			bookmark.Save();
			new Bookmark { UserGuid = User.Current.ID, OutlineFile = "Course.xml", Title = "Gone", HRef = "y.htm", Deleted = true }.Save();

			Assert.Equal("remember", Note.Load(User.Current, "a'b.htm").NoteText);
			// Delete marks the note rather than removing it. A later Load still returns an object,
			// with Deleted set.
			Note.Delete(User.Current, "a'b.htm");
			// Uncaching the freshly loaded note makes the next Load read the Deleted flag from
			// storage.
			PortalObjectCache.UnCacheObject(Note.Load(User.Current, "a'b.htm"));
			Assert.True(Note.Load(User.Current, "a'b.htm").Deleted);
			PortalObjectCache.UnCacheObject(bookmark);
			// The lookup uses lower-case "course.xml" against the stored "Course.xml", so the
			// match ignores case. The deleted "Gone" bookmark is left out, which leaves exactly
			// one.
			Bookmark loaded = Assert.Single(User.Current.GetBookmarks("course.xml"));
			// "1.10" must come back as the same text and not be normalized to "1.1".
			Assert.Equal("1.10", loaded.ResourceIndex);
			Assert.Equal("Two", loaded.Title);
		}

		[Fact]
		public void SchoolListsItsTeachersAndStudents()
		{
			// The school itself is never saved. Its Teachers and Students come from users whose
			// OwnerGuid is the school id, split by UserType.
			var school = new School(Guid.NewGuid()) { Name = "North" };
			NewUser(UserType.Teacher, school.ID);
			NewUser(UserType.Student, school.ID);
			NewUser(UserType.Student, school.ID);

			Assert.Single(school.Teachers);
			Assert.Equal(2, school.Students.Count);
		}

		[Fact]
		public void ClassKeepsTheStudentsOfItsLastCompleteAnswer()
		{
			User teacher = NewUser(UserType.Teacher, Guid.Empty);
			User first = NewUser(UserType.Student, Guid.Empty), second = NewUser(UserType.Student, Guid.Empty);
			var cls = new Class(Guid.NewGuid()) { TeacherGuid = teacher.ID, Name = "Period 1" };
			cls.Save();
			// The OKMore answer is partial and the Succeeded one completes it. The class ends up
			// with both students, 1 + 1 = 2, not just those of the final part.
			cls.ApplyStudents(Answer(CommandStatus.OKMore, first.ID), true);
			cls.ApplyStudents(Answer(CommandStatus.Succeeded, second.ID), true);

			Class loaded = Reload(cls, () => Class.LoadById(cls.ID));
			Assert.Equal("Period 1", loaded.Name);
			Assert.Equal(2, loaded.GetStudentsSynchronous(null).Count);
			Assert.Single(Class.LoadClassesByStudent(second.AsStudent));
			var other = new Class(Guid.NewGuid()) { TeacherGuid = Guid.NewGuid(), Name = "Period 2" };
			other.Save();
			// Links the first student to a second class directly, with no class object involved,
			// so LoadClassesByStudent now finds two classes.
			Student.SaveClassLink(null, first.ID, other.ID);
			Assert.Equal(2, Class.LoadClassesByStudent(first.AsStudent).Length);
			Assert.Single(Class.LoadClassesByTeacher(teacher.AsTeacher));
			// A deleted class, once saved, drops out of the teacher's list while the link data
			// remains.
			loaded.Deleted = true;
			loaded.Save();
			Assert.Empty(Class.LoadClassesByTeacher(teacher.AsTeacher));
		}

		[Fact]
		public void TeamMembersAndTeamsOfAMember()
		{
			User manager = NewUser(UserType.Manager, Guid.Empty), member = NewUser(UserType.Professional, Guid.Empty);
			var team = new Team(Guid.NewGuid()) { Name = "Blue", ManagerGuid = manager.ID };
			team.Save();
			team.ApplyMembers(Answer(CommandStatus.Complete, member.ID, manager.ID), false);
			// This link repeats one that the Complete answer already made. The member count below
			// staying at 2 shows that duplicates do not double-count.
			ProfessionalUser.SaveTeamLink(null, member.ID, team.ID);

			Team loaded = Reload(team, () => Team.LoadById(team.ID));
			Assert.Equal(2, loaded.GetMembersSynchronous(null).Count);
			// Same instance, not just equal values: the manager object is served from the cache
			// that NewUser filled.
			Assert.Same(manager, loaded.Manager.User);
			// A manager guid that matches no stored user yields a null Manager rather than an
			// exception.
			Assert.Null(new Team(Guid.NewGuid()) { ManagerGuid = Guid.NewGuid() }.Manager);
			Assert.Equal("Blue", Team.LoadTeamsByMember(member.AsProfessionalUser)[0].Name);
		}

		[Fact]
		public void OrganizationCompanyAndCertificationExamRoundTrip()
		{
			User.Current = NewUser(UserType.Professional, Guid.Empty);
			// The apostrophe in the name checks quoting on save and load.
			var org = new Organization(Guid.NewGuid()) { Name = "O'Org", HigherEd = false, RequiredEmailDomain = "org.example" };
			org.Save();
			var company = new Company(Guid.NewGuid()) { Name = "Acme", City = "Town" };
			company.Save();
			Company.SaveAdminLink(null, company.ID, User.Current.ID);
			var exam = new CertificationExam(Guid.NewGuid()) { CertificationGuid = Guid.NewGuid(), ClassGuid = Guid.NewGuid(), AllowedRetakes = 2, Proctored = true };
			exam.Save();

			Organization loadedOrg = Reload(org, () => Organization.LoadById(org.ID));
			Assert.Equal("O'Org", loadedOrg.Name);
			Assert.False(loadedOrg.HigherEd);
			Assert.Equal("org.example", loadedOrg.RequiredEmailDomain);
			Assert.Equal("Town", Reload(company, () => Company.LoadById(company.ID)).City);
			// IsCompanyAdmin is true only after the link written by SaveAdminLink.
			Assert.True(Company.LoadById(company.ID).IsCompanyAdmin(User.Current));
			// An admin link counts for its own company and organization alone.
			var otherCompany = new Company(Guid.NewGuid()) { Name = "Other" };
			otherCompany.Save();
			Assert.False(otherCompany.IsCompanyAdmin(User.Current));
			// Each collection raises one load notice, however often it is read.
			int notices = 0;
			// Only notices raised on the test thread are counted, so loads finishing on other
			// threads cannot change the tally.
			Thread reader = Thread.CurrentThread;
			company.PropertyChanged += delegate { if (Thread.CurrentThread == reader) notices++; };
			Assert.Equal(3, company.Contacts.Count);
			Assert.NotNull(company.Teams);
			company.Managers.Prepare();
			company.Employees.Prepare();
			company.Teams.Prepare();
			Assert.Equal(3, notices);
			User faculty = NewUser(UserType.Faculty, Guid.Empty);
			Organization.SaveAdminLink(null, org.ID, faculty.ID);
			// loadedOrg was fetched before the link was saved, so the admin check reads links at
			// call time, not at load time.
			Assert.True(loadedOrg.IsOrgAdmin(faculty));
			// An unsaved organization with no links gives false for the same user.
			Assert.False(new Organization(Guid.NewGuid()).IsOrgAdmin(faculty));
			CertificationExam loadedExam = Reload(exam, () => CertificationExam.LoadById(exam.ID));
			Assert.Equal(2, loadedExam.AllowedRetakes);
			Assert.True(loadedExam.Proctored);
		}
	}

	[Collection("LocalDB")]
	public class ReportDataTests : DataTestBase
	{
		/// <summary>
		/// Each call creates a product with a random id in [1000, 1000000) (upper bound excluded)
		/// and activates it for the owner. Report filters then find it through
		/// ProductActivation.LoadByUser.
		/// </summary>
		static Product NewProduct(User owner, int sims)
		{
			var product = new Product(new Random().Next(1000, 1000000)) { Title = "Course", OutlineGuid = Guid.NewGuid(), SimCount = sims };
			product.Save();
			new ProductActivation(Guid.NewGuid().ToString()) { UserGuid = owner.ID, CDId = product.ID }.Save();
			return product;
		}

		[Fact]
		public void PersonalScoresSummarizeEachResource()
		{
			User user = NewUser(UserType.Student, Guid.Empty);
			Product product = NewProduct(user, 0);
			var exam = new Resource(Guid.NewGuid()) { Name = "exam1", Title = "Exam One", ResourceType = 'E', RequiredScore = 0.7f };
			exam.Save();
			exam.SaveOutlineLink(product.ID, exam.ID, Guid.NewGuid(), "", "");
			// Two attempts: 0.6 over 30 s, then one hour later 0.9 over 60 s.
			new ResourceResult(user.ID, exam.ID, DateTime.Now.AddHours(-2)) { Score = 0.6f, SecondsInResource = 30 }.Save();
			new ResourceResult(user.ID, exam.ID, DateTime.Now.AddHours(-1)) { Score = 0.9f, SecondsInResource = 60 }.Save();
			var report = new Report("Scores", "", PersonalReports.BuildScoresReport);

			report.Build(user, new FilterValues(new object[] { ProductActivation.LoadByUser(user)[0], new[] { 'E' }, DateRange.Empty, false }), null, null);

			// Worked out from the two attempts: column 1 holds 30 + 60 = 90 s, column 2 the best
			// score 0.9, column 4 0.6 (both the earlier and the lower score), column 5 the mean
			// (0.6 + 0.9) / 2 = 0.75 compared to 3 decimals, and column 6 the count 2.
			object[] row = report.ReportData[0];
			Assert.Equal("Exam One", row[0]);
			Assert.Equal(90, ((ResourceResult)row[1]).SecondsInResource);
			Assert.Equal(0.9f, ((ResourceResult)row[2]).Score);
			Assert.Equal(0.6f, ((ResourceResult)row[4]).Score);
			Assert.Equal(0.75f, ((ResourceResult)row[5]).Score, 3);
			Assert.Equal(2, row[6]);
		}

		[Fact]
		public void GroupProgressByPercentFromStoredOutlineProgress()
		{
			User teacher = NewUser(UserType.Teacher, Guid.Empty), student = NewUser(UserType.Student, Guid.Empty);
			// SimCount 4 is the denominator: the student's 2 completed sims give 2 / 4 = 50% in
			// both percent columns.
			Product product = NewProduct(teacher, 4);
			var cls = new Class(Guid.NewGuid()) { TeacherGuid = teacher.ID, Name = "C" };
			cls.Save();
			cls.ApplyStudents(Answer(CommandStatus.Succeeded, student.ID), false);
			// Progress is keyed by the outline guid, so it must match the product's OutlineGuid
			// for the report to find it.
			new OutlineProgress { OutlineGuid = product.OutlineGuid, SimsCompleted = 2 }.SaveForUser(student);
			var report = new Report("Progress", "", GroupReports.BuildProgressByPercentReport);

			report.Build(null, new FilterValues(new object[] { cls, new[] { 'S' } }), null, null);

			// Column 2 is titled with the product, and the row holds the student object itself,
			// not a name.
			Assert.Equal(new object[] { student, "50%", "50%" }, report.ReportData[0]);
			Assert.Equal(product.Title, report.Columns[2].Title);
		}

		[Fact]
		public void GroupUsageShowsExamTimeUnderExams()
		{
			User teacher = NewUser(UserType.Teacher, Guid.Empty), student = NewUser(UserType.Student, Guid.Empty);
			Product product = NewProduct(teacher, 0);
			var exam = new Resource(Guid.NewGuid()) { Name = "exam1", Title = "Exam One", ResourceType = 'E' };
			exam.Save();
			exam.SaveOutlineLink(product.ID, exam.ID, Guid.NewGuid(), "", "");
			// Only time is recorded here, with no score. The report still lists the 60 s under the
			// Exams column.
			new ResourceResult(student.ID, exam.ID, DateTime.Now.AddHours(-1)) { SecondsInResource = 60 }.Save();
			var cls = new Class(Guid.NewGuid()) { TeacherGuid = teacher.ID, Name = "C" };
			cls.Save();
			cls.ApplyStudents(Answer(CommandStatus.Succeeded, student.ID), false);
			var report = new Report("Usage", "", GroupReports.BuildProductUsageReport);

			report.Build(null, new FilterValues(new object[] { cls, ProductActivation.LoadByUser(teacher)[0], DateRange.Empty }), null, null);

			Assert.Equal("Exams", report.Columns[4].Title);
			Assert.Equal(60, report.ReportData[0][4]);
		}

		[Fact]
		public void PopupsKeepTheirTextUntilReset()
		{
			var popup = new PortalObject { ID = "loginpopup", ObjectType = PortalObjectType.Popup };
			popup.SetProperty("Text", "Welcome");
			// The object's ID "loginpopup" routes its Text into LoginPopup and leaves LogoutPopup
			// untouched.
			Popups.ProcessPortalObject(popup);
			Assert.Equal("Welcome", Popups.LoginPopup);
			Assert.Null(Popups.LogoutPopup);
			// Popups keeps static state, so Reset is what clears it between uses.
			Popups.Reset();
			Assert.Null(Popups.LoginPopup);
		}
	}

	[Collection("LocalDB")]
	public class LocalSettingsTests : DataTestBase
	{
		[Fact]
		public void SettingsLiveInTheCache()
		{
			LocalDB.Current.SetSetting("UploadHTMLFolder", "/tmp/x");
			LocalDB.Current.SetSetting(global::T.U(7), true.ToString());
			// Closing the database before reading back shows the settings were stored, not merely
			// held in memory.
			LocalDB.Current.Close();

			// Reading through the ISettings interface returns the same stored value.
			Assert.Equal("/tmp/x", ((DalviLin.Runtime.ISettings)LocalDB.Current).GetSetting("UploadHTMLFolder"));
			// A key that was never set gives null, not an empty string.
			Assert.Null(LocalDB.Current.GetSetting("never set"));
			// PreventCRCCheck changes only when UpdateStrictCRCCheckingStatus runs. It follows the
			// stored setting written above: true here, then false after the second update.
			LocalDB.Current.UpdateStrictCRCCheckingStatus();
			Assert.True(Allador.Util.WebRetriever.PreventCRCCheck);
			LocalDB.Current.SetSetting(global::T.U(7), false.ToString());
			LocalDB.Current.UpdateStrictCRCCheckingStatus();
			Assert.False(Allador.Util.WebRetriever.PreventCRCCheck);
		}
	}
}
