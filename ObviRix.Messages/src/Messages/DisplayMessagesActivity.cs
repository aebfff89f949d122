/*
 * Activity that ignores its startup parameter and asks ClientUI to show a MessagesCtrl as the
 * content.
 */
using DalviLin.Runtime;

namespace ObviRix.Messages
{
    public class DisplayMessagesActivity : DalviLin.Runtime.IActivity
    {
        public DisplayMessagesActivity()
        {
        }

        public void Execute(object startupParameter)
        {
            ClientUI.SetContentControl(typeof(MessagesCtrl));
        }
    }
}
