/*
 * Activity that ignores its startup parameter and shows the report account lookup control as
 * content.
 */
using DalviLin.Runtime;

namespace ObviRix.ManagementConsole
{
    class DisplayReportConsole : IActivity
    {
        #region Public Methods
        public void Execute(object startupParameter)
        {
            ClientUI.SetContentControl(typeof(ReportAccountLookup));
        }
        #endregion
    }
}
