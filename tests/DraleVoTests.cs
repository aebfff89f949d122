using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BbLearnServer;
using BbWsClient;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using DraleVo;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// The Blackboard export through BbInterop, against the Blackboard Learn stand-in.
	/// </summary>
	[Collection("LocalDB")]
	public class DraleVoTests : DataTestBase, IDisposable
	{
		readonly BbLearnServer.Server server;
		readonly string host;

		/// <summary>
		/// xUnit makes a new instance for every test, so each test gets its own server with fresh
		/// data, and Dispose stops it again.
		/// </summary>
		public DraleVoTests()
		{
			int port;
			server = StartServer(out port);
			host = "127.0.0.1:" + port;
		}

		/// <summary>
		/// A teacher and two students in one course, on a free port of this machine.
		/// </summary>
		internal static Server StartServer(out int port)
		{
			BbLearnData data = new BbLearnData { ToolRegistrationPassword = "regpass" };
			data.Users.Add(new Account { Id = "_1_1", Login = "teacher", Password = "pw", GivenName = "Tess", FamilyName = "Teach" });
			data.Users.Add(new Account { Id = "_2_1", Login = "ann", GivenName = "Ann", FamilyName = "Able" });
			data.Users.Add(new Account { Id = "_3_1", Login = "bob", GivenName = "Bob", FamilyName = "Baker" });
			data.Courses.Add(new Course { Id = "_7_1", Name = "Networking" });
			data.Members.Add(new Member { Id = "_10_1", CourseId = "_7_1", UserId = "_1_1", Role = "P" });
			data.Members.Add(new Member { Id = "_11_1", CourseId = "_7_1", UserId = "_2_1", Role = "S" });
			data.Members.Add(new Member { Id = "_12_1", CourseId = "_7_1", UserId = "_3_1", Role = "S" });
			port = FreePort();
			Server server = new Server(data);
			server.Start(port);
			return server;
		}

		internal static int FreePort()
		{
			// Binding port 0 lets the system pick an unused loopback port. The probe is stopped at
			// once so the caller can use that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Dispose() => server.Stop();

		BbInterop LoginAsTool()
		{
			// Registration comes first so that "secret" is the tool password the login is checked
			// against; the login then uses a new BbInterop.
			new BbInterop(false, host).RegisterTool("regpass", "secret");
			BbInterop bb = new BbInterop(false, host);
			bb.LoginAsTool("secret");
			return bb;
		}

		[Fact]
		public void RegistersTheToolAgainButNotWithAWrongPassword()
		{
			BbInterop bb = new BbInterop(false, host);
			bb.RegisterTool("regpass", "secret");
			// Blackboard refuses a second registration with a "reregister" message, which counts as registered.
			bb.RegisterTool("regpass", "secret");
			Assert.Equal("Invalid tool registration password", Assert.Throws<BbInterop.BbRegisterException>(() => bb.RegisterTool("wrong", "secret")).Message);
		}

		[Fact]
		public void FailedLoginAndUnreachableServerAreReportedApart()
		{
			new BbInterop(false, host).RegisterTool("regpass", "secret");
			Assert.Throws<BbInterop.BbLoginException>(() => new BbInterop(false, host).LoginAsTool("wrong"));
			// A port from FreePort has no listener, so this call fails to connect instead of
			// failing to log in, which is a different exception.
			Assert.Throws<BbInterop.BbConnectException>(() => new BbInterop(false, "127.0.0.1:" + FreePort()).LoginAsTool("secret"));
		}

		[Fact]
		public void FindsTheTeachersCoursesAndTheCoursesStudents()
		{
			BbInterop bb = LoginAsTool();
			Assert.Equal("teacher", bb.FindUserNameByBBUserId(bb.FindBBUserId("teacher")));
			Assert.Null(bb.FindBBUserId("nobody"));
			Assert.Equal(new[] { "_7_1 Networking" }, bb.FindCoursesForTeacher("teacher").Select(c => c.Id + " " + c.Name));
			// Only members with role "S" are listed, so the teacher is left out.
			Assert.Equal(new[] { "Able, Ann (ann) _2_1", "Baker, Bob (bob) _3_1" }, bb.FindStudentsNameByCourseId("_7_1").Select(s => s + " " + s.BBUserId));
		}

		[Fact]
		public void StudentWhoseAccountIsUnavailableIsLeftOutOfTheCoursesStudents()
		{
			// The server reads its data while it runs, so changing it here after the start still
			// takes effect.
			server.Data.Users.Single(u => u.Id == "_3_1").Available = false;
			BbInterop bb = LoginAsTool();
			Assert.Equal(new[] { "Able, Ann (ann) _2_1" }, bb.FindStudentsNameByCourseId("_7_1").Select(s => s + " " + s.BBUserId));
		}

		[Fact]
		public void ExportsScoresAsGradebookColumnsAndUpdatesThemOnTheNextExport()
		{
			BbInterop bb = LoginAsTool();
			// A random product ID keeps these rows apart from rows that other tests save in the
			// shared database.
			var product = new Product(new Random().Next(1000, 1000000)) { Title = "Course", OutlineGuid = Guid.NewGuid() };
			product.Save();
			var lab = new Resource(Guid.NewGuid()) { Name = "lab1", ResourceType = 'S' };
			lab.Save();
			lab.SaveOutlineLink(product.ID, lab.ID, Guid.NewGuid(), "", "");
			User ann = NewUser(UserType.Student, Guid.Empty), bob = NewUser(UserType.Student, Guid.Empty);
			ann.BbUserId = "_2_1";
			bob.BbUserId = "_3_1";
			// These results are an hour old, so the results saved after the first export are
			// newer.
			new ResourceResult(ann.ID, lab.ID, DateTime.Now.AddHours(-1)) { Score = 0.85f }.Save();
			new ResourceResult(bob.ID, lab.ID, DateTime.Now.AddHours(-1)) { Score = 0.5f }.Save();
			var cols = new List<BbInterop.BbGradebookColumn> { new BbInterop.BbGradebookColumn { ColumnName = "lab1(LabSim: Course)", Title = "lab1", Points = 20, ResourceId = lab.ID } };
			var progress = new List<int>();
			Func<bool> export = () => bb.CreateGradebookColumnsAndScores(product.ID, "_7_1", cols, new List<User> { ann, bob }, new ManualResetEvent(false), (p, text) => progress.Add(p));

			Assert.True(export());
			new ResourceResult(bob.ID, lab.ID, DateTime.Now) { Score = 0.75f }.Save();
			new ResourceResult(ann.ID, lab.ID, DateTime.Now) { Score = 0.6f }.Save();
			Assert.True(export());

			// The second export updates the column made by the first one instead of adding
			// another.
			ColumnVO column = server.Data.Columns.Single();
			Assert.Equal(new object[] { "lab1(LabSim: Course)", 20.0, true }, new object[] { column.columnName, column.possible, column.externalGrade });
			// The expected grades match each student's higher result, not the later one: ann 0.85
			// × 20 = 17.00 and bob 0.75 × 20 = 15.00. _11_1 is ann's membership and _12_1 is
			// bob's.
			Assert.Equal(new[] { "_11_1 17.00", "_12_1 15.00" }, server.Data.Scores.Select(s => s.memberId + " " + s.manualGrade).OrderBy(s => s));
			Assert.Equal(100, progress.Last());
		}
	}
}
