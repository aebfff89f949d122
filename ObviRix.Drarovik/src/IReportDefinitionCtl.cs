using System.Windows.Controls;
using ObviRix.Reports;
using Allador.Util;
namespace ObviRix.Drarovik
{
    /// <summary>
    /// Panels use this to validate, fill from a definition, and write changes back.
    /// </summary>
    public interface IReportDefinitionCtl 
    {
        bool Validate();
        void Apply(ReportXml rx);
        void Load(ReportXml rx);
    }

    /// <summary>
    /// A panel that serves several report sources is told which one it shows.
    /// </summary>
    public interface IReportCtl
    {
        string TipoReporte { set; }
    }
}
