/*
 * Carries one report build's inputs and results between the caller and the report builder. The
 * data context, filter values, cancel event, progress handler and font are fixed at construction.
 * ReportData, Columns and RowHeights start null and are filled by the code that builds the report.
 * The ManualResetEvent lets a long build check whether the caller has asked it to stop.
 */
using System.Drawing;
using System.Threading;

using Allador.Util;

using GlobalCommon;

using DalviLin.Runtime;
using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
    public class BuildReportArgs
    {
        readonly object _dataContext;
        readonly ManualResetEvent _cancelEvent;
        readonly FilterValues _filterValues;
        readonly ProgressChangeHandler _progressChangeHandler;
        object[][] _reportData;
        ReportColumn[] _columns;
        int[] _rowHeights;
        readonly Font _reportFont;

        public BuildReportArgs(object dataContext, FilterValues filterValues, ManualResetEvent cancelEvent, ProgressChangeHandler progressChangeHandler, Font reportFont)
        {
            _dataContext = dataContext;
            _filterValues = filterValues;
            _cancelEvent = cancelEvent;
            _progressChangeHandler = progressChangeHandler;
            _reportFont = reportFont;
        }

        public object DataContext { get { return _dataContext; } }
        public FilterValues FilterValues { get { return _filterValues; } }
        public ManualResetEvent CancelEvent { get { return _cancelEvent; } }
        public ProgressChangeHandler ProgressChangeHandler { get { return _progressChangeHandler; } }
        public object[][] ReportData { get { return _reportData; } set { _reportData = value; } }
        public ReportColumn[] Columns { get { return _columns; } set { _columns = value; } }
        public int[] RowHeights { get { return _rowHeights; } set { _rowHeights = value; } }
        public Font ReportFont { get { return _reportFont; } }
    }
}
