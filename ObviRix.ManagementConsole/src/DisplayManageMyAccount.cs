/*
 * Activity that opens the management console for the signed-in user, passing a three-element array
 * whose last two entries are null.
 */
using DalviLin.Data;
using DalviLin.Runtime;

namespace ObviRix.ManagementConsole
{
    class DisplayManageMyAccount : IActivity
    {
        #region Public Methods
        public void Execute(object startupParameter)
        {
            ManagementConsole.Display(new object[] { User.Current, null, null });
        }
        #endregion
    }
}
