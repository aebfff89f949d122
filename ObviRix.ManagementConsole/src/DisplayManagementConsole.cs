/*
 * Activity that sends administrators to the account lookup control and opens the management
 * console directly on the current user for everyone else.
 */
using DalviLin.Data;
using DalviLin.Runtime;

namespace ObviRix.ManagementConsole
{
    class DisplayManagementConsole : IActivity
    {
        #region Public Methods
        public void Execute(object startupParameter)
        {
            if (User.Current.UserType == UserType.Administrator)
                ClientUI.SetContentControl(typeof(ManageAccountLookup));
            else
                ManagementConsole.Display(User.Current);
        }
        #endregion
    }
}
