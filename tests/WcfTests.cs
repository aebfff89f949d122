using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;
using Xunit;

namespace DalviLin.Tests
{
	public class WcfTransportTests
	{
		[Fact]
		public void CommandRoundTrip()
		{
			var cmd = new Command { CommandType = CommandType.GETNOTE, Critical = true, Priority = CommandPriority.Critical, Status = CommandStatus.OKMore, StatusDetail = "d", PollDelay = TimeSpan.FromSeconds(30), SliceIndex = 2 };
			cmd.SetParamByName("href", "a.htm");
			cmd.SetParamByName("empty", "");
			// Setting href a second time replaces its value. The command therefore keeps 2
			// parameters, and href reads "b.htm".
			cmd.SetParamByName("href", "b.htm");
			var po = new PortalObject { ObjectType = PortalObjectType.Note, ID = "7" };
			po.SetProperty("Text", "hi");
			// A null property comes back as an empty string.
			po.SetProperty("None", null);
			cmd.AddObject(po);
			// Null Parameters and Objects come back as empty arrays, not null.
			var bare = new Command { Parameters = null, Objects = null };

			var tp = BinaryTransportEncoder.Decode(BinaryTransportEncoder.Encode(new TransportPackage { Commands = new[] { cmd, bare }, MoreObjectsInQueue = true }));

			Assert.True(tp.MoreObjectsInQueue);
			var c = tp.Commands[0];
			Assert.Equal(CommandType.GetNote, c.CommandType);
			Assert.Equal(cmd.ID, c.ID);
			Assert.True(c.Critical);
			Assert.Equal(CommandPriority.Critical, c.Priority);
			Assert.Equal(CommandStatus.OKMore, c.Status);
			Assert.Equal("d", c.StatusDetail);
			Assert.Equal(TimeSpan.FromSeconds(30), c.PollDelay);
			Assert.Equal(2, c.SliceIndex);
			Assert.Equal(2, c.Parameters.Length);
			Assert.Equal("b.htm", c.GetParamByName("href"));
			Assert.Equal("", c.GetParamByName("empty"));
			Assert.Null(c.GetParamByName("missing"));
			Assert.Equal("7", c.Objects[0].ID);
			Assert.Equal(PortalObjectType.Note, c.Objects[0].ObjectType);
			Assert.Equal("hi", c.Objects[0].GetProperty("Text"));
			Assert.Equal("", c.Objects[0].GetProperty("None"));
			Assert.Empty(tp.Commands[1].Parameters);
			Assert.Empty(tp.Commands[1].Objects);
			// Each new Command gets its own ID.
			Assert.NotEqual(cmd.ID, bare.ID);
		}

		[Fact]
		public void CorruptPackageThrows()
		{
			// Bytes that are not a whole package must throw. Any exception type passes.
			Assert.ThrowsAny<Exception>(() => BinaryTransportEncoder.Decode(new BinaryTransportPackage { Data = new byte[] { 80, 75, 3, 4, 1, 2, 3 } }));
		}
	}

	public class WcfServerTests
	{
		[Fact]
		public void CountryComesFromCultureAndCanBeOverridden()
		{
			// The country is the parenthesised part of the current culture's English name.
			string country = MachineID.Country;
			Assert.Contains("(" + country + ")", CultureInfo.CurrentCulture.EnglishName);
			// A second read returns the same string instance.
			Assert.Same(country, MachineID.Country);
			MachineID.Country = "Elsewhere";
			Assert.Equal("Elsewhere", MachineID.Country);
			// Setting null drops the override, and the value comes from the culture again.
			MachineID.Country = null;
			Assert.Equal(country, MachineID.Country);
		}

		[Fact]
		public void UnreachableServerGivesNoClient()
		{
			// Port 0 lets the system pick a free port. Stopping the listener leaves nothing
			// listening there, so the connection is refused.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			OrbisServer.OrbisServerURL = "http://127.0.0.1:" + port + "/";
			// Forget any earlier access check, so the unreachable address is tested.
			OrbisServer.Current.ClearLastServerAccessCheck();
			Assert.False(OrbisServer.Current.OrbisServerIsAccessible);
			Assert.Null(OrbisServer.Current.PortalService);
		}

		[Fact]
		public void ServerTimeFollowsOffset()
		{
			// Passing the server's current time as one hour behind makes ServerDateTimeUtc run an
			// hour behind. The check allows ±5 seconds.
			OrbisServer.SetServerTimeOffset(DateTime.UtcNow.AddHours(-1));
			Assert.InRange((DateTime.UtcNow.AddHours(-1) - OrbisServer.ServerDateTimeUtc).TotalSeconds, -5, 5);
			// Resets the offset to zero for later tests.
			OrbisServer.SetServerTimeOffset(DateTime.UtcNow);
		}
	}
}
