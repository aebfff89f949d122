using System;
using System.IO;
using ValroDex.Interop;
using ValroDex.IO;
using Xunit;

namespace DalviLin.Tests
{
	public class ValroDexTests
	{
		[Fact]
		public void RetrieveTextExpandsOnlyRelativeIncludes()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			File.WriteAllText(Path.Combine(dir, "part.htm"), "B");
			// The include that climbs to the parent folder adds nothing. Only part.htm is
			// expanded, which gives a, B, c, d.
			File.WriteAllText(Path.Combine(dir, "page.htm"), "a<!--#include file=\"part.htm\"-->c<!--#include file=\"../part.htm\"-->d");
			Assert.Equal("aBcd", URL.RetrieveText(Path.Combine(dir, "page.htm")));
		}

		[Fact]
		public void BrokerMessageKeepsParameterTypes()
		{
			Guid id = Guid.NewGuid();
			// The list mixes a uint, a negative int, a Guid, a bool and a null. Assert.Equal
			// compares each item with Equals, so 7u coming back as an int 7 would fail.
			object[] sent = { Messages.InterfaceRequested, 7u, -3, id, true, null };
			Messages.DecodeMessage(Messages.EncodeMessage(MessageType.Request, id, id, sent), out MessageType type, out Guid messageId, out Guid targetId, out object[] received);
			Assert.Equal(MessageType.Request, type);
			Assert.Equal(sent, received);
		}
	}
}
