using DalviLin.Data;
using DalviLin.WCF.PortalService;
using ObviRix.ManagementConsole;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// The console's screens are WPF; this runs what the license editor hands to the portal.
	/// </summary>
	public class ManagementConsoleTests
	{
		[Fact]
		public void LicenseUpdateSendsOnlyTheListedPropertiesWithTheTitles()
		{
			var license = new License(7) { Description = "Lab seats", CDIDList = "12,14", MaxIndex = 150, ActivationsUsed = 3 };
			PortalObject po = license.ToPortalObject(LicenseCbx.Description, LicenseCbx.MaxIndex, LicenseCbx.TitleIDs,
				LicenseCbx.TitleCnt, LicenseCbx.TitleSerNos, LicenseCbx.TitleCDKeyPerms);
			Assert.Equal("7", po.ID);
			Assert.Equal("Lab seats", po.GetProperty("Description"));
			Assert.Equal("150", po.GetProperty("MaxIndex"));
			Assert.Equal("12,14", po.GetProperty("CDIDList"));
			Assert.Null(po.GetProperty("ActivationsUsed"));
		}
	}
}
