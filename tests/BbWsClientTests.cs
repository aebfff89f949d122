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
			int port;
			server = StartServer(out port);
			host = "http://127.0.0.1:" + port;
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
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Dispose() => server.Stop();

		WebserviceWrapper Connect()
		{
			WebserviceWrapper ws = new WebserviceWrapper(host, Vendor, Program, 3600);
			ws.initialize_v1();
			return ws;
		}

		[Fact]
		public void TeacherLogsInAndListsACoursesMembers()
		{
			WebserviceWrapper ws = Connect();
			Assert.True(ws.loginUser("teacher", "pw"));
			CourseMembershipVO[] members = ws.getCourseMembershipWrapper().loadCourseMembership("_7_1", new MembershipFilter { filterType = 2, filterTypeSpecified = true });
			Assert.Null(ws.getLastError());
			Assert.Equal(new[] { "_1_1 P", "_2_1 S", "_3_1 S" }, members.Select(m => m.userId + " " + m.roleId));

			UserVO[] users = ws.getUserWrapper().getUser(new UserFilter { id = new[] { "_2_1" } });
			Assert.Equal("Able", users.Single().extendedInfo.familyName);
		}
	}
}
