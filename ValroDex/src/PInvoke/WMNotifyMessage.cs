using System.Windows.Forms;

namespace ValroDex.PInvoke
{
    /// <summary>
    /// ValroDex wrapper for the Microsoft Windows WM_NOTIFY message.
    /// </summary>
    public class WMNotifyMessage : MessageBase
    {
        /// <summary>
        /// Copied once in the constructor, so later reads return the header as it was when the
        /// message was wrapped, not the live native memory.
        /// </summary>
        internal readonly NMHDR nmhdr;

        /// <summary>
        /// Initializes a new instance of the WMNotifyMessage class.
        /// </summary>
        /// <param name="m">Message to wrap.</param>
        public WMNotifyMessage(Message m) : base(m, MessageType.WM_NOTIFY)
        {
            // Marshals the header out of lParam immediately; the pointer is only valid while the
            // message is being processed.
            nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));
        }

        /// <summary>
        /// Gets the NMHDR structure pointed to by the lParam member of the message.
        /// </summary>
        public NMHDR NMHDR
        {
            get
            {
                return nmhdr;
            }
        }

        /// <summary>
        /// Gets the identifier of the control sending the message.
        /// </summary>
        public int idCtrl
        {
            get
            {
                // Narrows WParam to int; WM_NOTIFY carries the control identifier there.
                return (int)Message.WParam;
            }
        }
    }
}
