namespace Orbis.Reports
{
    /// <summary>
    /// The sources a custom report is built on. TipoReporte is the name a definition keeps as its
    /// data source (ReportXml.DataSource), from which the server builds the report.
    /// </summary>
    public static class ReportLabSimUser
    {
        public const string TipoReporte = "LabSimUser";
    }

    public static class ReportCrmAccount
    {
        public const string TipoReporte = "CrmAccount";
    }

    public static class ReportCrmDetail
    {
        public const string TipoReporte = "CrmDetail";
    }

    public static class ReportCRMSchedule
    {
        public const string TipoReporte = "CRMSchedule";
    }
}

namespace Orbis.Services
{
    /// <summary>
    /// The properties of a report definition that an update of it carries to the portal, named as
    /// the report list's commands name them.
    /// </summary>
    public static class PresentationService
    {
        public const string PresentationResourcesRES = "Name";
        public const string PresentationResourcesDAT = "OwnerGuid";
        public const string PresentationResourcesPNG = "Deleted";
        public const string PresentationResourcesXML = "ReportXml";
    }
}
