using System.IO;
using Xunit;

namespace DalviLin.Tests
{
	public class GlobalCommonTests
	{
		[Fact]
		public void Crc()
		{
			string f = Path.GetTempFileName();
			File.WriteAllText(f, "123456789");
			Assert.Equal(0xCBF43926u, CRC32.GetCRC(f));
		}
	}
}
