/*
 * Activity that ignores its startup parameter and shows the merge-my-accounts control as the
 * client's content.
 */
using DalviLin;
using DalviLin.Data;
using DalviLin.Runtime;

namespace ObviRix.ManagementConsole
{
    class DisplayMergeAccounts : IActivity
    {
        #region Public Methods
        public void Execute(object startupParameter)
        {
            ClientUI.SetContentControl(typeof(MergeMyAccounts));
        }
        #endregion
    }
}
