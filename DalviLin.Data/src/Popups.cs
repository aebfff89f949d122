/*
 * Keeps the login and logout popup texts, read from the Text property of portal objects whose ID
 * matches case-insensitively; objects with any other ID change nothing.
 */
using System;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
    public static class Popups
    {
        public static string LoginPopup;
        public static string LogoutPopup;

        public static void ProcessPortalObject(PortalObject o)
        {
            if (String.Compare(o.ID, "LoginPopup", StringComparison.InvariantCultureIgnoreCase) == 0)
                LoginPopup = o.GetProperty("Text");
            else if (String.Compare(o.ID, "LogoutPopup", StringComparison.InvariantCultureIgnoreCase) == 0)
                LogoutPopup = o.GetProperty("Text");
        }

        /// <summary>
        /// Both texts return to null, the same as before any matching object has been processed.
        /// </summary>
        public static void Reset()
        {
            LoginPopup = null;
            LogoutPopup = null;
        }
    }
}
