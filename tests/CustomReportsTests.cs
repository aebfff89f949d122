using System;
using Allador.Util;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using Orbis.Reports;
using Orbis.Services;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// Custom report definitions below their WPF windows: the XML the panels edit, the local store
	/// the report list loads and the objects sent to the portal.
	/// </summary>
	[Collection("LocalDB")]
	public class CustomReportsTests : DataTestBase
	{
		[Fact]
		public void EditedReportXmlIsWrittenBackSavedAndSent()
		{
			// As the properties window does for a new report: the panels apply into the XML, which
			// goes back into the definition before it is saved and sent.
			var rdef = new ReportDefinition { ReportName = "Owners", OwnerGuid = Guid.NewGuid() };
			var rx = new ReportXml("<ReportData/>");
			rx.DataSource = ReportCrmAccount.TipoReporte;
			rx.Filters["OwnersListOneOwner"].Value = ";Option 1;Option 3";
			rx.Columns["AUM"].Visible = true;
			rx.Grouping = "Board";
			rdef.ReportXml = rx.Xml;
			rdef.Save();

			PortalObject sent = PortalObjectConverter.ToPortalObject(rdef, PresentationService.PresentationResourcesRES, PresentationService.PresentationResourcesDAT, PresentationService.PresentationResourcesPNG, PresentationService.PresentationResourcesXML);
			Assert.Equal("Owners", sent.GetProperty("Name"));
			Assert.Equal(rdef.OwnerGuid.ToString(), sent.GetProperty("OwnerGuid"));
			ReportDefinition loaded = Reload(rdef, () => Array.Find(ReportDefinition.LoadAll(), d => d.ID == rdef.ID));
			foreach (string xml in new[] { sent.GetProperty("ReportXml"), loaded.ReportXml })
			{
				var read = new ReportXml(xml);
				Assert.Equal("CrmAccount", read.DataSource);
				Assert.Equal(";Option 1;Option 3", read.Filters["OwnersListOneOwner"].Value);
				Assert.True(read.Columns["AUM"].Visible);
				Assert.Equal("Board", read.Grouping);
			}
		}

		[Fact]
		public void DefinitionFromThePortalIsListedUntilDeleted()
		{
			var po = new PortalObject { ID = Guid.NewGuid().ToString(), ObjectType = PortalObjectType.ReportDefinition };
			po.SetProperty("Name", "Synced");
			po.SetProperty("ReportXml", "<ReportData DataSource=\"LabSimUser\"/>");
			ReportDefinition rd = PortalObjectConverter.ToReportDefinition(po);
			rd.Save();
			Assert.Equal("Synced", Reload(rd, () => Array.Find(ReportDefinition.LoadAll(), d => d.ID == rd.ID)).ReportName);

			// As the list's delete does.
			rd.Deleted = true;
			rd.Save();
			PortalObjectCache.UnCacheObject(rd);
			Assert.DoesNotContain(ReportDefinition.LoadAll(), d => d.ID == rd.ID);
		}
	}
}
