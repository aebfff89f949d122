/*
 * Runs as an activity that, when executed, swaps the client's main content for the
 * AddRemoveContent control and ignores the startup parameter.
 */
using ObviRix.Setup;
using DalviLin.Runtime;

namespace ObviRix.Setup {    
    /// <summary>
    /// Displays DalviLin content setup  
    /// </summary>
    public class ContentSetup : IActivity {
        public ContentSetup()
        {

        }

        public void Execute(object startupParameter) {
            ClientUI.SetContentControl(typeof(AddRemoveContent));
        }
    }
}
