/*
 * Activity that, when executed, shows the custom reports control in the client UI, but only when
 * the current user's type is Class.
 */
using DalviLin.Runtime;
using DalviLin.Data;

namespace ObviRix.Drarovik
{
    public class DisplayCustomReports : IActivity
    {
        public DisplayCustomReports() { }

        public void Execute(object startupParameter)
        {
            if (User.Current.UserType == UserType.Class)
                ClientUI.SetContentControl(typeof(CustomReportsCtl));
        }
    }
}
