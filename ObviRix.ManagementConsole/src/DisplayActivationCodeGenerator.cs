/*
 * Activity that ignores its startup parameter and shows the activation code generator control as
 * the client's content.
 */
using DalviLin.Runtime;

namespace ObviRix.ManagementConsole
{
    class DisplayActivationCodeGenerator : IActivity
    {
        #region Public Methods
        public void Execute(object startupParameter)
        {
            ClientUI.SetContentControl(typeof(ActivationCodeGenerator));
        }
        #endregion
    }
}
