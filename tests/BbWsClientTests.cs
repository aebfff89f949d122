using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BbLearnServer;
using BbWsClient;
using Xunit;

namespace DalviLin.Tests
{
	public class BbWsClientTests : IDisposable
	{
		const string Vendor = "ValroDex Corporation", Program = "LabSim Blackboard Link";
		readonly Server server;
		readonly string host;

		public BbWsClientTests()
		{
			BbLearnData data = new BbLearnData { ToolRegistrationPassword = "regpass" };
			data.Users.Add(new Account { Id = "_1_1", Login = "teacher", Password = "pw", GivenName = "Tess", FamilyName = "Teach" });
			data.Users.Add(new Account { Id = "_2_1", Login = "ann", GivenName = "Ann", FamilyName = "Able" });
			data.Courses.Add(new Course { Id = "_7_1", Name = "Networking" });
			data.Members.Add(new Member { Id = "_10_1", CourseId = "_7_1", UserId = "_1_1", Role = "P" });
			data.Members.Add(new Member { Id = "_11_1", CourseId = "_7_1", UserId = "_2_1", Role = "S" });
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = new Server(data);
			server.Start(port);
			host = "http://127.0.0.1:" + port;
		}

		public void Dispose() => server.Stop();

		WebserviceWrapper Connect()
		{
			WebserviceWrapper ws = new WebserviceWrapper(host, Vendor, Program, 3600);
			ws.initialize_v1();
			return ws;
		}

		WebserviceWrapper LoginAsTool()
		{
			Assert.True(Connect().registerTool("export", "regpass", "secret", new[] { "Gradebook.WS:saveGrades" }, null).status);
			WebserviceWrapper ws = Connect();
			Assert.True(ws.loginTool("secret"));
			return ws;
		}

		[Fact]
		public void TeacherLogsInAndListsACoursesMembers()
		{
			WebserviceWrapper ws = Connect();
			Assert.True(ws.loginUser("teacher", "pw"));
			CourseMembershipVO[] members = ws.getCourseMembershipWrapper().loadCourseMembership("_7_1", new MembershipFilter { filterType = 2, filterTypeSpecified = true });
			Assert.Null(ws.getLastError());
			Assert.Equal(new[] { "_1_1 P", "_2_1 S" }, members.Select(m => m.userId + " " + m.roleId));

			UserVO[] users = ws.getUserWrapper().getUser(new UserFilter { id = new[] { "_2_1" } });
			Assert.Equal("Able", users.Single().extendedInfo.familyName);
		}

		[Fact]
		public void SavesGradebookColumnsAndScoresAndReadsThemBack()
		{
			GradebookWrapper gb = LoginAsTool().getGradebookWrapper();
			string colId = gb.saveColumns("_7_1", new[] { new ColumnVO { columnName = "Lab 1", possible = 20, possibleSpecified = true } }).Single();
			gb.saveGrades("_7_1", new[] { new ScoreVO { columnId = colId, memberId = "_11_1", manualGrade = "15.00", manualScore = 15, manualScoreSpecified = true } }, false);
			// A score saved again for the same column and member replaces the first.
			gb.saveGrades("_7_1", new[] { new ScoreVO { columnId = colId, memberId = "_11_1", manualGrade = "17.00" } }, false);

			ColumnVO column = gb.getColumns("_7_1", new ColumnFilter { filterType = 1, filterTypeSpecified = true }).Single();
			Assert.Equal(new object[] { colId, "Lab 1", 20.0 }, new object[] { column.id, column.columnName, column.possible });
			ScoreVO score = gb.getGrades("_7_1", new ScoreFilter { memberIds = new[] { "_11_1" } }).Single();
			Assert.Equal(colId + " 17.00", score.columnId + " " + score.manualGrade);
		}

		[Fact]
		public void FailedLoginIsReportedAndLeavesTheSessionOut()
		{
			Connect().registerTool("export", "regpass", "secret", null, null);
			WebserviceWrapper ws = Connect();
			Assert.False(ws.loginTool("wrong"));
			Assert.NotNull(ws.getLastError());
			Assert.Null(ws.getGradebookWrapper().getColumns("_7_1", new ColumnFilter()));
			Assert.Equal("Not logged in", ws.getLastError());
		}
	}
}
