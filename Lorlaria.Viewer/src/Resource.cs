namespace Lorlaria.Viewer
{
    /// <summary>
    /// The sim question's texts, kept with the viewer's other texts in ResourceText's resources.
    /// </summary>
    internal static class Resource
    {
        internal static string RunQuestion
        {
            // Each text is looked up through ResourceText's manager and culture, so setting
            // ResourceText.Culture changes these too. A missing key yields null.
            get { return T.ResourceText.ResourceManager.GetString("RunQuestion", T.ResourceText.Culture); }
        }

        internal static string ToLaunchQuestion
        {
            get { return T.ResourceText.ResourceManager.GetString("ToLaunchQuestion", T.ResourceText.Culture); }
        }

        internal static string ConfirmRelaunch
        {
            get { return T.ResourceText.ResourceManager.GetString("ConfirmRelaunch", T.ResourceText.Culture); }
        }

        internal static string Title
        {
            get { return T.ResourceText.ResourceManager.GetString("Title", T.ResourceText.Culture); }
        }

        internal static string SimulationComplete
        {
            get { return T.ResourceText.ResourceManager.GetString("SimulationComplete", T.ResourceText.Culture); }
        }
    }
}
