/*
 * Activity that ignores its startup parameter and shows the activation code lookup control as
 * content.
 */
using DalviLin.Runtime;

namespace ObviRix.ManagementConsole
{
    class DisplayActivationCodeLookup : IActivity
    {
        #region Public Methods
        public void Execute(object startupParameter)
        {
            ClientUI.SetContentControl(typeof(ActivationCodeLookup));
        }
        #endregion
    }
}
