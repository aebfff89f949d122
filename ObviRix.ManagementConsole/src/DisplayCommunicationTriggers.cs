/*
 * Activity that shows the communication triggers control only to administrators and throws for any
 * other user type, ignoring its startup parameter.
 */
using System;

using DalviLin;
using DalviLin.Data;
using DalviLin.Runtime;

namespace ObviRix.ManagementConsole
{
    class DisplayCommunicationTriggers : IActivity
    {
        #region Public Methods
        public void Execute(object startupParameter)
        {
            // Only the Administrator type passes; every other user type gets an exception and the
            // content is left unchanged.
            if (User.Current.UserType == UserType.Administrator)
                ClientUI.SetContentControl(typeof(CommunicationTriggers));
            else
                throw new Exception("management console.display communication triggers.not authorized");
        }
        #endregion
    }
}
