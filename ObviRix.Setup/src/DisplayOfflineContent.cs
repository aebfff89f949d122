using DalviLin.Runtime;

namespace ObviRix.Setup
{
    /// <summary>
    /// Displays the offline content screen (the course to preload and the web cache size).
    /// </summary>
    public class DisplayOfflineContent : IActivity
    {
        /// <summary>
        /// The startup parameter is ignored.
        /// </summary>
        public void Execute(object startupParameter)
        {
            ClientUI.SetContentControl(typeof(OfflineContent));
        }
    }
}
